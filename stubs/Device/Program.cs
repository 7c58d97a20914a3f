// Stand-in for the phone that starts the app: reads one command a line and prints the screen after each.
using System;
using System.IO;

namespace DeviceHost
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string filesDirectory = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "zenrerex-device");
			var phone = new Phone();
			Console.WriteLine(phone.Start(filesDirectory, args.Length > 1 && args[1] == "tablet"));
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (line.Trim().Length == 0)
					continue;
				if (line.Trim() == "quit")
					break;
				Console.WriteLine("> " + line);
				Console.WriteLine(phone.Run(line));
			}
			return 0;
		}
	}
}
