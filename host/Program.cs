using System;
using System.Globalization;

/// <summary>
/// The start: --width W --height H (768 1024), --seed N, --data DIR (the user data folder), then
/// one command a line on standard input (see README).
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		int width = 768, height = 1024, seed = 0;
		string data = "data";
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--width") width = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
			else if (args[i] == "--height") height = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
			else if (args[i] == "--seed") seed = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
			else if (args[i] == "--data") data = args[i + 1];
			else { Console.Error.WriteLine("unknown option " + args[i]); return 2; }
		}
		GameHost host = new GameHost(width, height, seed, data);
		string line;
		while (!host.HasQuit && (line = Console.ReadLine()) != null)
		{
			string output = host.Run(line);
			if (output.Length > 0) Console.WriteLine(output);
		}
		UnityEngine.Application.Quit();
		return 0;
	}
}
