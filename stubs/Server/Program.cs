// Starts the stand-in server for the online services on 127.0.0.1.
using System;

namespace StandIn.Server
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = int.Parse(Environment.GetEnvironmentVariable("LUDO_SERVER_PORT") ?? "7870");
			string state = Environment.GetEnvironmentVariable("LUDO_SERVER_STATE") ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ludoparty", "server-state.json");
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--port") port = int.Parse(args[i + 1]);
				if (args[i] == "--state") state = args[i + 1];
			}
			using (StandInServer server = new StandInServer(port, state).Start())
			{
				Console.WriteLine("stand-in server on " + server.BaseUrl + ", state in " + state);
				server.WaitForShutdown();
			}
		}
	}
}
