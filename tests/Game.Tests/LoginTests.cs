/*
 * Checks each way of logging in and the character calls that follow a login, each test inside its
 * own ServerFixture. LoginAsTheGameDoes returns null on success or the error text on failure; the
 * cases are a password, a wrong password, the web form, a launcher key and a port with no server.
 * The character tests subscribe to CharacterInfoHandler events, signal a ManualResetEventSlim from
 * the handler and wait for it up to ServerFixture.Wait. They unsubscribe in finally, because the
 * handler is held in GameGlobals and outlives each test.
 */
using System.Collections.Generic;
using System.Threading;
using A2m.Server;
using Xunit;

namespace Game.Tests
{
    // Login and character selection against the server stand-in, through the game's Login component
    // and the client library that GameGlobals wires up.
    [Collection("Engine")]
    public class LoginTests
    {
        [Fact]
        public void LoginWithThePasswordLogsIn()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                Assert.Null(server.LoginAsTheGameDoes(true));
                Assert.Equal("tester", GameGlobals.Connection.myUserName);
            }
        }

        [Fact]
        public void LoginWithAWrongPasswordIsRefused()
        {
            using (var server = new ServerFixture("tester", "wrong"))
            {
                Assert.Equal("invalid user name or password", server.LoginAsTheGameDoes(false));
                // A refused login leaves the client's user id at -1.
                Assert.Equal(-1, GameGlobals.Connection.myUserId);
            }
        }

        // The web login (Login.StartDLCLogin) admits a password holding the form's own characters and reports a wrong one.
        [Fact]
        public void WebLoginAdmitsAPasswordWithFormCharactersAndReportsAWrongOne()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                int port = AchievementTests.FreePort();
                // The password is changed while holding World.Lock; its & and + have their own
                // meaning in form-encoded bodies, so they must be escaped for the login to be
                // admitted.
                lock (server.World.Lock) server.World.FindAccount("tester")["password"] = "te&st+1";
                // The site serves the www folder on the free port and is handed the same world and
                // the game server's port, so it checks the password set above.
                using (var site = new GameServer.WebSite(System.IO.Path.Combine(System.AppContext.BaseDirectory, "www"), port, server.World, server.Port))
                {
                    site.Start();
                    var login = new UnityEngine.GameObject("Login").AddComponent<Login>();
                    try
                    {
                        // StartDLCLogin returns true for the accepted password and false for the
                        // wrong one, both against the same account.
                        Assert.True(login.StartDLCLogin("127.0.0.1:" + port, "tester", "te&st+1"));
                        Assert.False(login.StartDLCLogin("127.0.0.1:" + port, "tester", "wrong"));
                    }
                    finally { UnityEngine.Object.DestroyImmediate(login.gameObject); }
                }
            }
        }

        // The launcher starts the game with the name "." and a one-use login key (login.sid).
        [Fact]
        public void LoginWithALauncherKeyLogsIn()
        {
            using (var server = new ServerFixture(".", null))
            {
                // A key is issued for the account 'tester' and applied as the configured login
                // key, so the login succeeds without a password and the session's user name is the
                // account's, not '.'.
                Configuration.ApplyConfigurationLoginSID(server.World.IssueSid(server.World.FindAccount("tester")));
                Assert.Null(server.LoginAsTheGameDoes(true));
                Assert.Equal("tester", GameGlobals.Connection.myUserName);
            }
        }

        [Fact]
        public void NoServerOnThePortIsReported()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                // Binding to port 0 lets the system pick a free port; stopping the listener
                // releases it, so nothing answers there when the login tries that port.
                var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                probe.Start();
                int freePort = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Configuration.ApplyConfigurationLoginHost("127.0.0.1:" + freePort);
                // Only a non-empty error is required, since the wording of a failed connection is
                // not fixed.
                Assert.False(string.IsNullOrEmpty(server.LoginAsTheGameDoes(false)));
            }
        }

        [Fact]
        public void CharacterListArrivesAfterLoginAndAListedCharacterIsChosen()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                var handler = GameGlobals.CharacterHandler;
                List<CharacterLightData> list = null;
                string proto = null;
                var listed = new ManualResetEventSlim();
                CharacterInfoHandler.OnCharacterListDelegate onList = (p, l) => { proto = p; list = l; listed.Set(); };
                handler.OnCharacterList += onList;
                try
                {
                    var player = server.LoginAndChoose("Zanana");
                    Assert.True(listed.Wait(ServerFixture.Wait));
                    Assert.Equal("Zanana", proto);  // the last played character is proposed
                    // Exactly one character is listed, the one chosen by LoginAndChoose.
                    Assert.Equal(new[] { "Zanana" }, list.ConvertAll(c => c.Name));
                    Assert.Equal("Zanana", player.Character.Name);
                }
                finally
                {
                    handler.OnCharacterList -= onList;
                }
            }
        }

        // The name generator (UINameGenerator, CustomizationGUI) waits for the new character's
        // character.data after CreateCharacter, then starts play with it; no list comes before it
        // (ServerManager loads the Play level on a list after the first, before the level's download).
        [Fact]
        public void CreatedCharacterIsPlayedAtOnce()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                server.LoginAsTheGameDoes(true);
                SyncedPlayer created = null;
                bool listedFirst = false;
                var data = new ManualResetEventSlim();
                CharacterInfoHandler.OnCharacterDataDelegate onData = (id, player, light, level) => { created = player; data.Set(); };
                // listedFirst becomes true only for a list of more than one character that arrives
                // before the created character's data, and |= keeps it true once set. Example: a
                // two-character list before character.data sets it; the same list afterwards
                // leaves it false.
                CharacterInfoHandler.OnCharacterListDelegate onList = (proto, list) => listedFirst |= list.Count > 1 && !data.IsSet;
                GameGlobals.CharacterHandler.OnCharacterData += onData;
                GameGlobals.CharacterHandler.OnCharacterList += onList;
                try
                {
                    // The first and last parts 'Mo' and 'ri' make up the name 'Mori' that is
                    // checked below.
                    GameGlobals.CharacterHandler.CreateCharacter("Mo", "ri", "", new CharacterLightData(), TribeType.Bone);
                    Assert.True(data.Wait(ServerFixture.Wait), "no character.data for the created character");
                    Assert.Equal("Mori", created.Character.Name);
                    Assert.False(listedFirst, "a character list answered the creation");
                }
                finally
                {
                    GameGlobals.CharacterHandler.OnCharacterData -= onData;
                    GameGlobals.CharacterHandler.OnCharacterList -= onList;
                }
            }
        }

        // The name generator reserves the chosen name first (NameChosen); a taken name brings the
        // server's suggestions instead.
        [Theory]
        [InlineData("Mori", true)]
        [InlineData("Kibo", false)]
        public void ReservingANameSucceedsOnlyForAFreeName(string name, bool free)
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                server.LoginAsTheGameDoes(true);
                var handler = GameGlobals.CharacterHandler;
                List<string[]> suggestions = null;
                bool reserved = false;
                var answered = new ManualResetEventSlim();
                CharacterInfoHandler.OnCharacterNameReservedDelegate onReserved = () => { reserved = true; answered.Set(); };
                CharacterInfoHandler.OnNameReservationFailedDelegate onFailed = (reason, names) => { suggestions = names; answered.Set(); };
                handler.OnCharacterNameReserved += onReserved;
                handler.OnNameReservationFailed += onFailed;
                try
                {
                    // The name is split into a two-letter first part, the rest and an empty third
                    // part, so 'Kibo' is sent as 'Ki', 'bo' and ''.
                    handler.ReserveCharacterName(0, new[] { name.Substring(0, 2), name.Substring(2), "" });
                    Assert.True(answered.Wait(ServerFixture.Wait));
                    // Either callback sets answered, so reserved tells which one came; it is true
                    // only when onReserved ran.
                    Assert.Equal(free, reserved);
                    // Suggestions are checked only on failure; after a successful reservation the
                    // list stays null.
                    if (!free) Assert.NotEmpty(suggestions);
                }
                finally
                {
                    handler.OnCharacterNameReserved -= onReserved;
                    handler.OnNameReservationFailed -= onFailed;
                }
            }
        }
    }
}
