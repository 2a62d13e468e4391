// Stand-in for the game's executables, not the game: copied into a folder as iw4mp.exe or
// iw4sp.exe, it appends to started.log in its working folder its own file name, that folder and
// the environment it was given, then exits.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;

static class Program
{
	static void Main()
	{
		var log = new StringBuilder();
		log.AppendLine("started " + Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location) + " in " + Environment.CurrentDirectory);
		foreach (var variable in Environment.GetEnvironmentVariables().Cast<DictionaryEntry>().OrderBy(v => (string)v.Key))
			log.AppendLine(variable.Key + "=" + variable.Value);
		File.AppendAllText("started.log", log.ToString());
	}
}
