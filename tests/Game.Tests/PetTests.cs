using System.Threading;
using A2m.Server;
using Xunit;

namespace Game.Tests
{
    // The character's pet against the server stand-in, through the handler that GameGlobals wires up.
    [Collection("Engine")]
    public class PetTests
    {
        // the daily boost fills the pet's energy at the first ask of the day, at no later one
        [Fact]
        public void DailyBoostIsGivenOnceADay()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                server.LoginAndChoose("Zanana");
                int boosts = 0;
                var boosted = new ManualResetEventSlim();
                var toggled = new ManualResetEventSlim();
                PetHandler.OnPetSetEnergyDelegate onEnergy = (user, energy) => { Interlocked.Increment(ref boosts); boosted.Set(); };
                PetHandler.OnUpdatePetModeDelegate onMode = (user, auto) => toggled.Set();
                GameGlobals.PetHandler.OnPetSetEnergy += onEnergy;
                GameGlobals.PetHandler.OnUpdatePetMode += onMode;
                try
                {
                    GameGlobals.PetHandler.CheckPetDailyBoost();
                    Assert.True(boosted.Wait(ServerFixture.Wait));
                    GameGlobals.PetHandler.CheckPetDailyBoost();
                    GameGlobals.PetHandler.RequestPetModeToggle();   // answered once the second ask is handled: the last push
                    Assert.True(toggled.Wait(ServerFixture.Wait));
                    Assert.Equal(1, boosts);
                }
                finally
                {
                    GameGlobals.PetHandler.OnPetSetEnergy -= onEnergy;
                    GameGlobals.PetHandler.OnUpdatePetMode -= onMode;
                }
            }
        }
    }
}
