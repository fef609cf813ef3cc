// Stand-in for the QNAP-style NAS: starts the HTTP CGI stand-in over a local folder.
using System;
using System.Threading;

namespace NasStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 6)
			{
				Console.Error.WriteLine("usage: NasStandIn <port> <share-root-folder> <user> <password> <server-name> <firmware-version> [finder-address]");
				return 2;
			}
			using (var nas = new NasServer(int.Parse(args[0]), args[1], args[2], args[3], args[4], args[5]))
			{
				string[] finder = args.Length > 6 ? new[] { args[6] } : new string[0];
				nas.Start(finder);
				foreach (string address in finder)
					nas.StartFinder(address);
				Console.WriteLine("NAS stand-in '" + nas.ServerName + "' on http://127.0.0.1:" + nas.Port + "/ serving " + nas.Root);
				var quit = new ManualResetEventSlim();
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
				quit.Wait();
			}
			return 0;
		}
	}
}
