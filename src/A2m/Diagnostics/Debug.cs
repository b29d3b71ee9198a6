using System;

namespace A2m.Diagnostics
{
	// Log output of the client library: each line goes to LineWriter (the game sets LogFacade.pluginLog),
	// or to the console while none is set.
	public static class Debug
	{
		public static Action<string> LineWriter;

		public static void Log(string message)
		{
			Action<string> writer = LineWriter;
			if (writer != null)
			{
				writer(message);
			}
			else
			{
				Console.WriteLine(message);
			}
		}

		public static void Log(LogFacade.Context context, string message)
		{
			Log("[" + context + "] " + message);
		}
	}
}
