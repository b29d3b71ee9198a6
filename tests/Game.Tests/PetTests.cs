using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using A2m.Server;
using Xunit;

namespace Game.Tests
{
    // The character's pet against the server stand-in, through the handler that GameGlobals wires up.
    [Collection("Engine")]
    public class PetTests
    {
        // the daily boost reaches the pet at the first level entry of the day, as the DailyBoost pet event that the pet shows
        // (its parameter the orbs' count), at no later entry or ask that day
        [Fact]
        public void DailyBoostIsGivenOnceADay()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                var events = new BlockingCollection<string>();
                var toggled = new ManualResetEventSlim();
                PetHandler.OnUpdatePetModeDelegate onMode = (user, auto) => toggled.Set();
                GameGlobals.PetHandler.OnUpdatePetMode += onMode;
                Synchronizer sync = null;
                try
                {
                    sync = CombatTests.EnterLevel(server, events);
                    string[] f = CombatTests.Next(events, "Zanana", (int)SyncEvent.EventType.PetEvent);
                    var boost = new SyncEvent(f[0], SyncEvent.EventType.PetEvent, 0f);
                    boost.DecodeData(f);
                    var petEvent = new Pet_SyncEvent(boost);
                    Assert.Equal(PetInformation.SyncEventType.DailyBoost, petEvent.SyncType);
                    Assert.True(int.Parse(petEvent.SyncParams) > 0);
                    GameGlobals.ExtLevelEditor.RequestLevelState();   // the level entered again
                    GameGlobals.PetHandler.CheckPetDailyBoost();
                    GameGlobals.PetHandler.RequestPetModeToggle();   // answered once the ask is handled: the last push
                    Assert.True(toggled.Wait(ServerFixture.Wait));
                    Assert.DoesNotContain(events.SelectMany(e => e.Split('!')), e => e.StartsWith("Zanana&" + (int)SyncEvent.EventType.PetEvent + "&"));
                }
                finally
                {
                    GameGlobals.PetHandler.OnUpdatePetMode -= onMode;
                    if (sync != null) sync.Dispose();
                }
            }
        }
    }
}
