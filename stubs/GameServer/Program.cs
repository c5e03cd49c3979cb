// Stand-in for the game's server host: starts GameServer.Server and keeps it running until killed or stdin closes.
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		// --port N (0 = any free port), --data FILE (the store, kept between runs).
		public static int Main(string[] args)
		{
			int port = 0;
			string dataFile = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port" && i + 1 < args.Length)
				{
					port = int.Parse(args[++i]);
				}
				else if (args[i] == "--data" && i + 1 < args.Length)
				{
					dataFile = args[++i];
				}
				else
				{
					System.Console.Error.WriteLine("usage: GameServer [--port N] [--data FILE]");
					return 2;
				}
			}
			Server server = Server.Start(port, dataFile);
			System.Console.WriteLine("listening on " + server.BaseUrl);
			System.Console.Out.Flush();
			ManualResetEvent stop = new ManualResetEvent(false);
			System.Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				stop.Set();
			};
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
			if (!StdinIsNull())
			{
				// Ends when stdin closes (the parent went away).
				new Thread(() =>
				{
					System.Console.In.ReadToEnd();
					stop.Set();
				}) { IsBackground = true }.Start();
			}
			stop.WaitOne();
			server.Stop();
			return 0;
		}

		// A background start gets /dev/null as stdin: then run until killed.
		private static bool StdinIsNull()
		{
			try
			{
				FileSystemInfo link = new FileInfo("/proc/self/fd/0").ResolveLinkTarget(false);
				return link != null && link.FullName == "/dev/null";
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
