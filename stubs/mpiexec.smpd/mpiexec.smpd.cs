// Stand-in for the launcher mpiexec.smpd.exe, which is not on these machines. It does only what
// wmpiconfig calls: "-host HOST smpd.exe -set NAME VALUE ..." stores each pair, and
// "-host HOST smpd.exe -enumerate" prints every stored pair as two lines, name then value. Each
// host's settings are kept in the file ~/.mpiexec.smpd/HOST. The other options are ignored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

class mpiexec
{
	static int Main(string[] args)
	{
		string host = null;
		int i = 0;
		for (; i < args.Length && args[i] != "smpd.exe"; i++)
		{
			if (args[i] == "-host" && i + 1 < args.Length)
			{
				host = args[++i];
			}
		}
		try
		{
			Dns.GetHostEntry(host);
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("mpiexec: unable to resolve host " + host + ": " + e.Message);
			return 2;
		}

		string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".mpiexec.smpd");
		string file = Path.Combine(dir, host);
		// name, value, name, value, ...
		List<string> settings = new List<string>(File.Exists(file) ? File.ReadAllLines(file) : new string[0]);
		bool changed = false;
		for (i++; i < args.Length; i++)
		{
			if (args[i] == "-enumerate")
			{
				foreach (string line in settings)
				{
					Console.WriteLine(line);
				}
			}
			else if (args[i] == "-set" && i + 2 < args.Length)
			{
				int index = settings.IndexOf(args[i + 1]);
				while (index % 2 == 1)
				{
					index = settings.IndexOf(args[i + 1], index + 1);
				}
				if (index == -1)
				{
					settings.Add(args[i + 1]);
					settings.Add(args[i + 2]);
				}
				else
				{
					settings[index + 1] = args[i + 2];
				}
				changed = true;
				i += 2;
			}
		}
		if (changed)
		{
			Directory.CreateDirectory(dir);
			File.WriteAllLines(file, settings);
		}
		return 0;
	}
}
