// The host stands in for the Unity player: the console front. It starts the server stand-in (unless the port is
// taken or --no-server), builds the loader scene (or the scene named on the command line), runs frames in real
// time and executes player commands read from standard input between frames.
// Usage: Host [SCENE] [--data DIR] [--settings FILE] [--port N] [--no-server]
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Host
{
	static class Program
	{
		static int Main(string[] args)
		{
			string scene = null, data = null, settings = null;
			bool noServer = false;
			int port = 0;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--data") data = args[++i];
				else if (args[i] == "--settings") settings = args[++i];
				else if (args[i] == "--no-server") noServer = true;
				else if (args[i] == "--port") port = int.Parse(args[++i]);
				else scene = args[i];
			}
			if (port == 0) port = Player.LoadSettings(settings).GetProperty("server").GetProperty("port").GetInt32();
			GameServer.Server server = null;
			if (!noServer && !PortTaken(port)) server = GameServer.Server.Start(port);
			var player = Player.Start(settings, data, "http://127.0.0.1:" + port + "/", scene);

			var lines = new BlockingCollection<string>();
			new Thread(() =>
			{
				string l;
				while ((l = Console.ReadLine()) != null) lines.Add(l);
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();

			while (!player.Quit && !lines.IsCompleted)
			{
				if (lines.TryTake(out var line))
				{
					try
					{
						var output = player.Execute(line);
						if (output != null) Console.Write(output);
					}
					catch (Exception e) { Console.WriteLine("! " + (e.InnerException ?? e).Message); }
				}
				player.RunFor(Player.FrameSeconds);
			}
			Console.Out.Flush();
			server?.Stop();
			return 0;
		}

		static bool PortTaken(int port)
		{
			try { using (var c = new TcpClient()) { c.Connect("127.0.0.1", port); return true; } }
			catch (SocketException) { return false; }
		}
	}
}
