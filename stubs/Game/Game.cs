// Stand-in for the games' exes (MOHAA.exe, moh_spearhead.EXE, moh_breakthrough.EXE; the sandbox
// copies it in under those names): records each launch, its working folder and arguments, in
// launch.txt beside itself, so a launch can be seen.
using System;
using System.IO;

namespace Stubs
{
	public class Game
	{
		static void Main(string[] args)
		{
			string exe = System.Reflection.Assembly.GetEntryAssembly().Location;
			File.AppendAllText(Path.Combine(Path.GetDirectoryName(exe), "launch.txt"),
				Path.GetFileName(exe) + " in " + Environment.CurrentDirectory + ": " + string.Join(" ", args) + "\n");
		}
	}
}
