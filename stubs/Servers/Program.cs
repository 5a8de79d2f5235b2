// Stands in for the four outside servers at once: starts those named on the command line.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Servers
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var servers = new List<Server>();
			try
			{
				for (int i = 0; i < args.Length; i++)
				{
					string name = args[i];
					int count = name == "centraxx" ? 4 : name == "lab" || name == "dss" || name == "slides" ? 2 : 0;
					if (count == 0 || i + count >= args.Length || !int.TryParse(args[i + 1], out int port))
						throw new ArgumentException("wrong arguments at '" + name + "'");
					string a = args[i + 2];
					Server server = name == "lab" ? new LabService(port, a) : name == "dss" ? new Dss(port, a)
						: name == "slides" ? new SlideServer(port, a) : (Server)new Centraxx(port, a, args[i + 3], args[i + 4]);
					servers.Add(server);
					Console.WriteLine(name + " " + server.Url);
					i += count;
				}
				if (servers.Count == 0)
					throw new ArgumentException("no server given");
			}
			catch (Exception ex)
			{
				servers.ForEach(s => s.Dispose());
				Console.WriteLine(ex.Message);
				Console.WriteLine("usage: Servers.exe [lab <port> <stainsFile>] [dss <port> <token>] "
					+ "[slides <port> <slideFolder>] [centraxx <port> <user> <password> <inboxFolder>]");
				return 1;
			}

			if (Console.IsInputRedirected || Console.ReadLine() == null)
				Thread.Sleep(Timeout.Infinite);
			servers.ForEach(s => s.Dispose());
			return 0;
		}
	}
}
