// Stand-in for the game's server: start. Usage: GameServer [port (9339)] [httpPort (8080)]
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public const int DefaultPort = 9339;     // Configuration._defaultLoginPort of the client
		public const int DefaultHttpPort = 8080;

		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
			int httpPort = args.Length > 1 ? int.Parse(args[1]) : DefaultHttpPort;
			string dir = AppContext.BaseDirectory;
			World world = World.Load(Path.Combine(dir, "data.json"));
			using (Server server = new Server(world, port))
			using (WebSite web = new WebSite(Path.Combine(dir, "www"), httpPort, world, port))
			{
				server.Start();
				web.Start();
				Console.WriteLine("GameServer: game on 127.0.0.1:" + server.Port + ", web on http://127.0.0.1:" + httpPort + "/");
				ManualResetEvent quit = new ManualResetEvent(false);
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
				quit.WaitOne();
			}
		}
	}
}
