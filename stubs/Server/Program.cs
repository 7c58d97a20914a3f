// Replacement for the CRM server: the console program. Arguments: the data file (default sample-data.json beside it) and the port (default 4006).
using System;
using System.IO;
using System.Threading;

namespace ZENREREX.Server.Stub
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string dataFile = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "sample-data.json");
			int port = 4006;
			if (args.Length > 1 && !int.TryParse(args[1], out port))
			{
				Console.Error.WriteLine("usage: Server [data file] [port]");
				return 2;
			}
			Store store = Store.Load(dataFile);
			using (var server = new HttpServer(store, port))
			{
				server.Start();
				Console.WriteLine("Serving " + dataFile + " on http://127.0.0.1:" + port + "/ (Ctrl+C stops)");
				var stop = new ManualResetEventSlim();
				Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
				stop.Wait();
			}
			return 0;
		}
	}
}
