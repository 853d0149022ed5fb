/*
 * Tests of each browser's config rule, run against the sandbox that Machine.make builds and whose
 * folder it returns. Each check goes through edit: the browser reads its file, the test enables or
 * disables titles in memory, the browser writes the file back, and the test matches the text on
 * disk. A second edit in the same test rereads what the first one wrote, so the tests also show
 * that disabling restores a title's own launch entry.
 */
using System.IO;
using GBConfig;
using Games;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each browser's edits of its own config text, as GBConfig makes them.
	/// </summary>
	public class BrowserRuleTests
	{
		const string fullRegPath = @"HKEY_CURRENT_USER\Software\MapDownloader\path";
		/// <summary>
		/// The launcher's exe name, its registry location and its install folder, in that order;
		/// the expected entries join folder and name as "/install\\MapDownload(er!).exe".
		/// </summary>
		static readonly string[] basicParams = { "MapDownload(er!).exe", fullRegPath, "/install" };

		/// <summary>
		/// setBasicParams must come before readCfgFile. Both the read and the write must succeed,
		/// and the result is read back from disk rather than taken from the browser object.
		/// </summary>
		static string edit(Browser b, string file, System.Action<Browser> change)
		{
			b.setBasicParams(basicParams);
			Assert.True(b.readCfgFile());
			change(b);
			Assert.True(b.writeCfgFile());
			return File.ReadAllText(file);
		}

		[Fact]
		public void allSeeingEye()
		{
			string dir = Machine.make(), file = dir + "/ase/profile.ini";
			string text = File.ReadAllText(file);
			// Cuts the profile before the Breakthrough section and sets Installed=0 on the
			// sections left, so enabling Breakthrough has to append a whole section and enabling
			// Spearhead has to set Installed back to 1.
			File.WriteAllText(file, text.Substring(0, text.IndexOf("[Medal Of Honor Breakthrough]")).Replace("Installed=1", "Installed=0"));
			text = edit(new ASE(), file, b =>
			{
				b.enableGame(new MOHSH());
				b.enableGame(new MOHBT());
				Assert.True(b.isGameEnabled(new MOHSH()));
				// Allied Assault was never enabled, so it keeps its own exe command line and
				// doesn't count as enabled.
				Assert.False(b.isGameEnabled(new MOHAA()));
			});
			// The enabled command line quotes the launcher path and adds the title argument, here
			// "MOH SH", inside the outer quotes.
			Assert.Contains("[Medal Of Honor Spearhead]\r\nCmdLine=\"\"/install\\MapDownload(er!).exe\" MOH SH\"\r\nInstalled=1", text);
			Assert.Contains("[Medal Of Honor]\r\nCmdLine=\"\"" + dir + "/mohaa\\MOHAA.exe\"\"\r\nInstalled=0", text);
			// The appended section ends the file with no newline after Installed=1.
			Assert.EndsWith("\r\n[Medal Of Honor Breakthrough]\r\nCmdLine=\"\"/install\\MapDownload(er!).exe\" MOH BT\"\r\nInstalled=1", text);

			text = edit(new ASE(), file, b => b.disableGame(new MOHSH()));
			// Disabling puts back the title's own exe under its install folder, with the doubled
			// closing quote of the original form.
			Assert.Contains("[Medal Of Honor Spearhead]\r\nCmdLine=\"\"" + dir + "/mohsh\\moh_spearhead.EXE\"\"\r\n", text);
		}

		[Fact]
		public void xFire()
		{
			string dir = Machine.make(), file = dir + "/xfire/xfire_games.ini";
			// X-Fire sections are keyed by numbers, such as 4150 for Breakthrough and 4114 for
			// Allied Assault.
			string text = edit(new XFire(), file, b =>
			{
				b.enableGame(new MOHBT());
				Assert.True(b.isGameEnabled(new MOHBT()));
				Assert.False(b.isGameEnabled(new MOHSH()));
			});
			// Enabling points LauncherDirKey at the launcher's registry path, keeps only the
			// launcher's file name in LauncherExe, and puts "MOH BT" right after
			// %UA_LAUNCHER_EXE_PATH% in Launch.
			Assert.Contains("[4150]\r\nLongName=Medal Of Honor Breakthrough\r\nLauncherDirKey=" + fullRegPath + "\r\nLauncherExe=MapDownload(er!).exe\r\n"
				+ "Launch=%UA_LAUNCHER_EXE_PATH% MOH BT +set cl_playintro 0 %UA_LAUNCHER_EXTRA_ARGS% %UA_LAUNCHER_NETWORK_ARGS%\r\n", text);
			// Sections of titles that were not touched keep their original key and exe.
			Assert.Contains("[4114]\r\nLongName=Medal Of Honor\r\nLauncherDirKey=HKEY_CURRENT_USER\\software\\2015\\MOHAA\\basepath\r\nLauncherExe=MOHAA.exe\r\n", text);

			text = edit(new XFire(), file, b => b.disableGame(new MOHBT()));
			// Disabling restores the title's registry location, its exe name and the Launch line
			// without the title argument.
			Assert.Contains("[4150]\r\nLongName=Medal Of Honor Breakthrough\r\nLauncherDirKey=" + new MOHBT().getRegKeyLocation() + "\r\nLauncherExe=moh_breakthrough.EXE\r\n"
				+ "Launch=%UA_LAUNCHER_EXE_PATH% +set cl_playintro 0 %UA_LAUNCHER_EXTRA_ARGS% %UA_LAUNCHER_NETWORK_ARGS%\r\n", text);
		}

		[Fact]
		public void gamespyArcade()
		{
			string dir = Machine.make(), file = dir + "/gamespy/profiles/svcdata.cfg";
			// A second profile holding a copy of servers.cfg, and an empty profile, show that
			// every profile's servers.cfg is edited and that a profile without one gets none.
			string servers = dir + "/gamespy/profiles/player/servers.cfg", other = dir + "/gamespy/profiles/other/servers.cfg";
			Directory.CreateDirectory(dir + "/gamespy/profiles/other");
			File.Copy(servers, other);
			Directory.CreateDirectory(dir + "/gamespy/profiles/empty");

			// Enable, disable and enable again within one edit check that toggling in memory ends
			// in the last state before anything is written.
			string text = edit(new GamespyArcade(), file, b =>
			{
				b.enableGame(new MOHAA());
				b.disableGame(new MOHAA());
				Assert.False(b.isGameEnabled(new MOHAA()));
				b.enableGame(new MOHAA());
				Assert.True(b.isGameEnabled(new MOHAA()));
				Assert.False(b.isGameEnabled(new MOHSH()));
			});
			Assert.Contains("[mohaa]\r\nexepath=/install\\MapDownload(er!).exe\r\n", text);
			Assert.Contains("[mohaas]\r\nexepath=" + dir + "/mohsh\\moh_spearhead.EXE\r\n", text);
			foreach (string profile in new[] { servers, other })
				Assert.StartsWith("[mohaa]\r\nextra_cmdline=MOH AA\r\nfilter=\r\n\r\n[mohaas]\r\nextra_cmdline=\r\n", File.ReadAllText(profile));
			Assert.False(File.Exists(dir + "/gamespy/profiles/empty/servers.cfg"));

			text = edit(new GamespyArcade(), file, b => b.disableGame(new MOHAA()));
			Assert.Contains("[mohaa]\r\nexepath=" + dir + "/mohaa\\MOHAA.exe\r\n", text);
			Assert.StartsWith("[mohaa]\r\nextra_cmdline=\r\n", File.ReadAllText(servers));

			File.Delete(servers);
			File.Delete(other);
			// With no servers.cfg left in any profile, reading the config fails.
			Assert.False(new GamespyArcade().readCfgFile());
		}
	}
}
