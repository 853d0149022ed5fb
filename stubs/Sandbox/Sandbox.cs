// Stand-in for a user's machine: installs of the three Medal of Honor titles (map archives, and
// the game stand-in copied in as each title's exe), the config files of The All-Seeing Eye, X-Fire
// and GameSpy Arcade, and a map download server's folder www/maps (served by python3 -m
// http.server), with the titles and browsers registered as they register themselves. Under Mono
// the registry is files: HKEY_CURRENT_USER under $HOME/.mono/registry, HKEY_LOCAL_MACHINE under
// $MONO_REGISTRY_PATH.
// Usage: Sandbox.exe <folder>
using System.IO;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;

namespace Stubs
{
	public class Sandbox
	{
		static void Main(string[] args)
		{
			make(Path.GetFullPath(args[0]));
		}

		public static void make(string dir)
		{
			string aa = dir + "/mohaa", sh = dir + "/mohsh", bt = dir + "/mohbt";
			setValue(Registry.CurrentUser, @"software\2015\MOHAA", "basepath", aa);
			setValue(Registry.LocalMachine, @"Software\EA Games\Medal of Honor Allied Assault Spearhead\2.0", "path", sh);
			setValue(Registry.LocalMachine, @"Software\EA Games\Medal of Honor Allied Assault Breakthrough\2.0", "path", bt);
			writeArchive(aa + "/main/user-town.pk3", "maps/dm/town.bsp", "maps/obj/bridge.bsp", "textures/town.tga");
			writeArchive(aa + "/main/user-beach.pk3", "maps/dm/beach.bsp");
			writeArchive(sh + "/mainta/user-forest.pk3", "maps/dm/forest.bsp");
			writeArchive(bt + "/maintt/user-desert.pk3", "maps/obj/desert.bsp");

			string[,] titles = {
				{ "Medal Of Honor", "4114", "mohaa", aa + "\\MOHAA.exe", @"HKEY_CURRENT_USER\software\2015\MOHAA\basepath" },
				{ "Medal Of Honor Spearhead", "4152", "mohaas", sh + "\\moh_spearhead.EXE", @"HKEY_LOCAL_MACHINE\Software\EA Games\Medal of Honor Allied Assault Spearhead\2.0\path" },
				{ "Medal Of Honor Breakthrough", "4150", "mohaab", bt + "\\moh_breakthrough.EXE", @"HKEY_LOCAL_MACHINE\Software\EA Games\Medal of Honor Allied Assault Breakthrough\2.0\path" } };
			string ase = "", xfire = "", svcdata = "", servers = "";
			for (int i = 0; i < titles.GetLength(0); i++)
			{
				string exe = titles[i, 3];
				File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Game.exe"), exe.Replace('\\', '/'), true);
				ase += "[" + titles[i, 0] + "]\r\nCmdLine=\"\"" + exe + "\"\"\r\nInstalled=1\r\n\r\n";
				xfire += "[" + titles[i, 1] + "]\r\nLongName=" + titles[i, 0] + "\r\nLauncherDirKey=" + titles[i, 4]
					+ "\r\nLauncherExe=" + exe.Substring(exe.LastIndexOf('\\') + 1)
					+ "\r\nLaunch=%UA_LAUNCHER_EXE_PATH% +set cl_playintro 0 %UA_LAUNCHER_EXTRA_ARGS% %UA_LAUNCHER_NETWORK_ARGS%"
					+ "\r\nLauncherNetworkArgs=+connect %UA_GAME_HOST_NAME%\r\nLauncherPasswordArgs=+password %UA_GAME_HOST_PASSWORD%\r\nDetectExe=1\r\n\r\n";
				svcdata += "[" + titles[i, 2] + "]\r\nexepath=" + exe + "\r\nname=" + titles[i, 0] + "\r\n\r\n";
				servers += "[" + titles[i, 2] + "]\r\nextra_cmdline=\r\nfilter=\r\n\r\n";
			}
			writeFile(dir + "/ase/profile.ini", ase);
			setValue(Registry.CurrentUser, @"Software\UDP Soft\The All-Seeing Eye\Settings", "CurrentProfile", dir + "/ase/profile.ini");
			writeFile(dir + "/xfire/xfire_games.ini", xfire);
			setValue(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\xfire.exe", "", dir + "/xfire\\xfire.exe");
			writeFile(dir + "/gamespy/profiles/svcdata.cfg", svcdata);
			writeFile(dir + "/gamespy/profiles/player/servers.cfg", servers);
			setValue(Registry.CurrentUser, @"Software\GameSpy\GameSpy Arcade", "InstDir", dir + "/gamespy");
			writeArchive(dir + "/www/maps/user-river.pk3", "maps/dm/river.bsp");
			writeFile(dir + "/www/maps/MOHservermaps.xml",
				"<?xml version=\"1.0\"?><MapDownloaderXml><map><name>river</name><filename>user-river.pk3</filename></map></MapDownloaderXml>");
		}

		static void setValue(RegistryKey root, string path, string name, string value)
		{
			using (RegistryKey key = root.CreateSubKey(path))
				key.SetValue(name, value);
		}

		static void writeFile(string path, string contents)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, contents);
		}

		public static void writeArchive(string path, params string[] entries)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
			{
				foreach (string entry in entries)
				{
					zip.PutNextEntry(new ZipEntry(entry));
					// Each entry holds only its own name in ASCII, not the map or texture data a
					// real pk3 carries; the tests read only entry names, and compare whole
					// archives byte for byte.
					byte[] data = System.Text.Encoding.ASCII.GetBytes(entry);
					zip.Write(data, 0, data.Length);
				}
			}
		}
	}
}
