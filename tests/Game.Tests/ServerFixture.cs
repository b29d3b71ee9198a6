using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using A2m.Server;
using UnityEngine;

namespace Game.Tests
{
    // The server stand-in in-process on a free loopback port, with a fresh world from its data file;
    // the game's login settings point at it. Disposing logs the shared connection out and stops the server.
    public sealed class ServerFixture : IDisposable
    {
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
        public readonly GameServer.World World;
        private readonly GameServer.Server _server;
        // readers that the game holds from its start and that the server's pushes reach: the world statistics (a pet's profile
        // at level entry reads its energy from them) and the achievement list, not read yet (a progress push waits for it)
        private readonly UnityEngine.GameObject _statistics = new UnityEngine.GameObject("WorldStatistics"), _achievements = new UnityEngine.GameObject("AchievementStatic");
        private readonly AchievementStaticJson _previousAchievements = GameFlow.AchievementStaticJson;

        public int Port { get { return _server.Port; } }

        public ServerFixture(string user, string password)
        {
            World = GameServer.World.Load(Path.Combine(AppContext.BaseDirectory, "data.json"));
            _server = new GameServer.Server(World, 0);
            _server.Start();
            _statistics.AddComponent<StatisticDataXML>();
            _achievements.SetActive(false);   // it does not download here
            GameFlow.AchievementStaticJson = _achievements.AddComponent<AchievementStaticJson>();
            GameGlobals.ConnectionManager.Logout();  // creates the client and its handlers, as the game's first read does
            Configuration.UpdateProperties(false, new SortedDictionary<string, string>
            {
                { "login.host", "127.0.0.1:" + _server.Port }, { "login.user", user }, { "login.sid", password }, { "login.auto", "true" }
            });
        }

        // Logs in the way the game's auto-login does (ServerManager: Login.StartLogin); returns the reported error.
        public string LoginAsTheGameDoes(bool expectSuccess)
        {
            var loggedIn = new ManualResetEventSlim();
            var failed = new ManualResetEventSlim();
            string error = null;
            ConnectionManager.OnLoginDelegate onLogin = () => loggedIn.Set();
            GameGlobals.ConnectionManager.OnLogin += onLogin;
            var login = new GameObject("Login").AddComponent<Login>();
            login.OnErrorDelegate += e => { if (!string.IsNullOrEmpty(e)) { error = e; failed.Set(); } };
            try
            {
                login.StartLogin();
                WaitHandle.WaitAny(new[] { loggedIn.WaitHandle, failed.WaitHandle }, Wait);
                if (expectSuccess && !loggedIn.IsSet) throw new TimeoutException("no login: " + error);
                return error;
            }
            finally
            {
                GameGlobals.ConnectionManager.OnLogin -= onLogin;
                UnityEngine.Object.DestroyImmediate(login.gameObject);
            }
        }

        // Logs in and plays the named character (character.select answers with its character.data).
        public SyncedPlayer LoginAndChoose(string character)
        {
            var chosen = new ManualResetEventSlim();
            CharacterInfoHandler.OnCharacterDataDelegate onData = (id, player, light, level) => { if (player != null) chosen.Set(); };
            GameGlobals.CharacterHandler.OnCharacterData += onData;
            try
            {
                LoginAsTheGameDoes(true);
                GameGlobals.CharacterHandler.ChooseCharacter(character, TribeType.None);
                if (!chosen.Wait(Wait)) throw new TimeoutException("no character.data for " + character);
                return GameGlobals.Connection.ClientState.Player;
            }
            finally
            {
                GameGlobals.CharacterHandler.OnCharacterData -= onData;
            }
        }

        // Logs a second client of the test's own in (a second player), as the game's client logs in.
        public void LoginOther(GameClient other, string user, string password)
        {
            var loggedIn = new ManualResetEventSlim();
            other.onConnection += (ok, error) => other.Login("game", user, password);
            other.onLogin += (ok, name, error) => loggedIn.Set();
            other.Connect("127.0.0.1", Port);
            if (!loggedIn.Wait(Wait)) throw new TimeoutException("no login for " + user);
        }

        // The reader thread still delivers the lines it holds after the logout, on its own thread (the tests do not run in
        // queue mode): its end is waited for, so that no push of this test reaches the next one.
        public void Dispose()
        {
            var ended = new ManualResetEventSlim();
            ConnectionManager.OnDisconnectDelegate onEnd = () => ended.Set();
            GameGlobals.ConnectionManager.OnDisconnect += onEnd;
            bool connected = GameGlobals.Connection.IsConnected();
            GameGlobals.ConnectionManager.Logout();
            if (connected) ended.Wait(Wait);
            GameGlobals.ConnectionManager.OnDisconnect -= onEnd;
            _server.Dispose();
            UnityEngine.Object.DestroyImmediate(_statistics);
            UnityEngine.Object.DestroyImmediate(_achievements);
            GameFlow.AchievementStaticJson = _previousAchievements;
        }
    }
}
