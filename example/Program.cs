/*
 * Takes one path, loads it when present, echoes top-level values then each bracketed section with
 * its keys, and writes an incremented counter back to that path.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Mellator.Configuration.Example
{
	// Usage: dotnet run --project example -- FILE
	// Prints FILE's settings, raises [Example] Runs by one and saves FILE.
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("Usage: dotnet run --project example -- FILE");
				return 1;
			}

			IniFile ini = new IniFile();
			ini.FileName = args[0];
			// Skipping Load for a missing file lets the first run start empty; Save then creates
			// the file.
			if (File.Exists(ini.FileName))
			{
				ini.Load();
			}

			foreach (KeyValuePair<string, string> val in ini.Values)
			{
				Console.WriteLine(string.Format("{0}={1}", val.Key, val.Value));
			}
			foreach (KeyValuePair<string, IniFile.ValueCollection> section in ini.Sections)
			{
				Console.WriteLine(string.Format("[{0}]", section.Key));
				foreach (KeyValuePair<string, string> val in section.Value)
				{
					Console.WriteLine(string.Format("{0}={1}", val.Key, val.Value));
				}
			}

			// A default of 0 makes a first run store 1, and Runs=4 becomes 5.
			int runs = ini.ReadSetting("Example", "Runs", 0) + 1;
			ini.WriteSetting("Example", "Runs", runs);
			ini.Save();
			Console.WriteLine(string.Format("Runs: {0}", runs));
			return 0;
		}
	}
}
