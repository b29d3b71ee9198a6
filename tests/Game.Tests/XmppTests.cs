/*
 * Tests the game's XMPP handler against a real server. A test starts prosody only if nothing
 * already listens on the client port, then drives two JabberHandler instances through connect,
 * room creation, joining and a broadcast. The handlers raise their events only when
 * CheckConnection is called, so Pump calls it on both handlers between checks of a counter or
 * captured value that their callbacks set. Cleanup closes both connections and kills prosody only
 * if this test started it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using A2m.Server.Jabber;
using Xunit;

namespace Game.Tests
{
    // The messaging of the /xmpp console commands: two clients of the game's XMPP handler on the project's prosody
    // (xmpp/prosody.cfg.lua, started here when nothing answers on its port; .ci/run installs and starts it).
    public class XmppTests
    {
        /// <summary>
        /// A successful TCP connect to 5222, the standard XMPP client port on the local host, means
        /// a server is already running.
        /// </summary>
        private static bool Answers()
        {
            try { using (var c = new TcpClient()) { c.Connect("127.0.0.1", 5222); return true; } }
            catch (SocketException) { return false; }
        }

        /// <summary>
        /// Returns null when a server already answers; using and the finally block both accept a
        /// null process.
        /// </summary>
        private static Process StartProsody()
        {
            if (Answers()) return null;
            // Walks up from the test's output directory to the first directory holding
            // xmpp/prosody.cfg.lua, which becomes the working directory so that the relative
            // config path resolves.
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "xmpp", "prosody.cfg.lua"))) dir = Path.GetDirectoryName(dir);
            Directory.CreateDirectory("/tmp/game-prosody");
            var prosody = Process.Start(new ProcessStartInfo("prosody", "--config xmpp/prosody.cfg.lua -F") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true });
            // Polls up to 100 times at 100 ms, about 10 seconds; the process is returned even if
            // it never answers, and the connect assertion then fails.
            for (int i = 0; i < 100 && !Answers(); i++) Thread.Sleep(100);
            return prosody;
        }

        // Raises the handler's events (as JabberManager.Update does each frame) until the condition holds.
        private static bool Pump(Func<bool> done, params JabberHandler[] handlers)
        {
            // At most 100 rounds of 50 ms, about 5 seconds.
            for (int i = 0; i < 100 && !done(); i++)
            {
                foreach (JabberHandler h in handlers) h.CheckConnection(0f, 0f);
                Thread.Sleep(50);
            }
            // Checks once more after the loop, so a condition that became true during the last
            // sleep still counts.
            return done();
        }

        [Fact]
        public void AMessageToAJoinedRoomReachesTheOtherClient()
        {
            using (Process prosody = StartProsody())
            {
                var mobo = new JabberHandler(null);
                var kibo = new JabberHandler(null);
                try
                {
                    // The counters are shared by both handlers' callbacks: connected must reach 2
                    // and joined counts joins across both clients.
                    int connected = 0, joined = 0;
                    string heard = null;
                    mobo.OnConnectionSuccess += () => connected++;
                    kibo.OnConnectionSuccess += () => connected++;
                    mobo.OnRoomJoined += room => joined++;
                    kibo.OnRoomJoined += room => joined++;
                    kibo.OnReceivedMessage += (message, from) => heard = from + ": " + message;
                    mobo.ForceConnect("mobo", "localhost");
                    kibo.ForceConnect("kibo", "localhost");
                    Assert.True(Pump(() => connected == 2, mobo, kibo));
                    mobo.CreateRoom("lobby");
                    // Creating the room joins its creator, so joined is 1 before kibo joins.
                    Assert.True(Pump(() => joined == 1, mobo, kibo));
                    kibo.JoinRoom("lobby");
                    Assert.True(Pump(() => joined == 2, mobo, kibo));
                    mobo.BroadcastMessageOnJabber("hello from mobo");
                    Assert.True(Pump(() => heard != null, mobo, kibo));
                    // The sender is reported by its bare name, so the joined text is "mobo: hello
                    // from mobo".
                    Assert.Equal("mobo: hello from mobo", heard);
                }
                finally
                {
                    mobo.CloseConnection();
                    kibo.CloseConnection();
                    if (prosody != null) { prosody.Kill(); prosody.WaitForExit(); }
                }
            }
        }
    }
}
