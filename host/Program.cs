// The start of the game on this machine: options, the scene, then typed commands.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace LudoHost
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string scene = "main", script = null;
			// Options are read in pairs. A final argument with no value after it is ignored
			// without an error.
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--scene": scene = args[i + 1]; break;
					case "--device": Settings.DeviceName = args[i + 1]; break;
					case "--server": StandIn.Services.StandInConnection.ServerUrl = args[i + 1]; break;
					case "--data": Settings.DataFolder = args[i + 1]; break;
					case "--script": script = args[i + 1]; break;
					default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
				}
			}
			// With LUDO_LOG set to 1 the sink is left as it is. Otherwise game log lines go to the
			// device's log file through Scene.LogSink.
			if (Environment.GetEnvironmentVariable("LUDO_LOG") != "1") UnityEngine.Debug.Sink = Scene.LogSink;
			Scene world = Scene.Load(scene);
			if (world == null) { Console.Error.WriteLine("unknown scene " + scene); return 2; }
			TextReader input = script == null ? Console.In : new StreamReader(script);
			Commands commands = new Commands(world);
			string line;
			while ((line = input.ReadLine()) != null)
			{
				line = line.Trim();
				// Blank lines and lines starting with # are skipped and not echoed.
				if (line.Length == 0 || line.StartsWith("#")) continue;
				if (line == "quit" || line == "exit") break;
				// The command is echoed before it runs, so its output follows it.
				Console.WriteLine("> " + line);
				commands.Run(line);
			}
			Engine.Quit();
			return 0;
		}
	}
}
