/*
 * Logs in, waits for the level start that login brings, then asks to play that level and waits for
 * the play answer and the room join, each on its own event with the fixture's timeout.
 */
using System.Threading;
using A2m.Server;
using Xunit;

namespace Game.Tests
{
    // Level play: the chosen character's level is started (ServerManager loads it on OnStartLevel),
    // then played: the client joins the level's room.
    [Collection("Engine")]
    public class LevelEntryTests
    {
        [Fact]
        public void ChosenCharacterStartsAndJoinsItsLastLevel()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                var levels = GameGlobals.ExtLevelEditor;
                string started = null, room = null;
                var start = new ManualResetEventSlim();
                var play = new ManualResetEventSlim();
                var joined = new ManualResetEventSlim();
                // Error and level are joined with "|", so an empty error shows as the leading bar
                // in the expected string.
                ExtLevelEditor.OnStartLevelDelegate onStart = (error, level, surrounding) => { started = error + "|" + level; start.Set(); };
                // roomId > 0 checks for a real room id without fixing its value.
                ExtLevelEditor.OnPlayLevelDelegate onPlay = (error, roomId, name) => { room = error + "|" + name + "|" + (roomId > 0); play.Set(); };
                ConnectionManager.OnJoinRoomDelegate onJoin = () => joined.Set();
                levels.OnStartLevel += onStart;
                levels.OnPlayLevel += onPlay;
                try
                {
                    server.LoginAndChoose("Zanana");
                    Assert.True(start.Wait(ServerFixture.Wait));
                    Assert.Equal("|LV_CRS_townsquare01", started);

                    GameGlobals.ConnectionManager.OnJoinRoom += onJoin;   // after the login's lobby join
                    levels.StartPlayLevel();
                    Assert.True(play.Wait(ServerFixture.Wait));
                    Assert.Equal("|LV_CRS_townsquare01|True", room);
                    Assert.True(joined.Wait(ServerFixture.Wait));
                    // The active room's name must equal the level name given in the play answer.
                    Assert.Equal("LV_CRS_townsquare01", GameGlobals.Connection.GetActiveRoom().GetName());
                }
                finally
                {
                    // onJoin is removed here as well, even though it is subscribed only partway
                    // through the try.
                    levels.OnStartLevel -= onStart;
                    levels.OnPlayLevel -= onPlay;
                    GameGlobals.ConnectionManager.OnJoinRoom -= onJoin;
                }
            }
        }
    }
}
