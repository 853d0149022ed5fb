/*
 * Startup tests: the program is run with a fresh sandbox and the tests check what it does at once.
 * It registers its own folder, lists the browsers, scans the maps into the records file and reads
 * each browser's config. A launcher registered elsewhere, or a missing config file, must produce a
 * message.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void firstStartRegistersItsFolderListsBrowsersAndScansTheMaps()
		{
			Machine.make();
			using (Running gb = new Running())
			{
				// The first start stores its own startup folder as the path value.
				Assert.Equal(Application.StartupPath, Registry.CurrentUser.OpenSubKey(@"software\mapdownloader").GetValue("path"));
				Assert.Equal(new[] { "The All-Seeing Eye", "X-Fire", "Gamespy Arcade" }, gb.find<ListBox>("browsers").Items.Cast<string>());
				string records = File.ReadAllText(@"Map Records/MOHusermaps.xml");
				foreach (string map in new[] { "<name>town</name><filename>user-town.pk3", "<name>bridge</name>", "<name>beach</name>", "<name>forest</name>", "<name>desert</name>" })
					Assert.Contains(map, records);
				// Every map archive of the three titles is scanned, bridge included since it
				// shares town's archive, and the texture is not recorded.
				Assert.DoesNotContain("town.tga", records);
			}
		}

		[Fact]
		public void aStartWithoutTheDownloaderBesideItShowsAnErrorAndStaysOpen()
		{
			Machine.make();
			// The registered folder does not contain the launcher.
			Registry.CurrentUser.CreateSubKey(@"software\mapdownloader").SetValue("path", "/elsewhere");
			using (Running gb = new Running(false))
			{
				Machine.waitFor(() => gb.message.Text.Contains("Cannot find local copy of MapDownload(er!).exe"));
				// The error leaves the stored path unchanged.
				Assert.Equal("/elsewhere", Registry.CurrentUser.OpenSubKey(@"software\mapdownloader").GetValue("path"));
				Assert.True(gb.form.Visible);
				Assert.False(gb.find<ListBox>("browsers").Enabled);
			}
		}

		[Fact]
		public void anUnreadableConfigIsReported()
		{
			string dir = Machine.make();
			File.Delete(dir + "/xfire/xfire_games.ini");
			using (Running gb = new Running(false))
			{
				Machine.waitFor(() => gb.message.Text.StartsWith("Problem reading one or more config file"));
				// An unreadable X-Fire file is reported, but the browsers list is still enabled.
				Machine.waitFor(() => gb.find<ListBox>("browsers").Enabled);
			}
		}

		[Fact]
		public void selectingABrowserListsTheTitlesCheckedWhereItStartsTheDownloader()
		{
			string dir = Machine.make();
			string ase = File.ReadAllText(dir + "/ase/profile.ini");
			// Points the ASE profile's Spearhead command line at the launcher in the startup
			// folder, so that Spearhead, index 1, is the only title checked.
			File.WriteAllText(dir + "/ase/profile.ini", ase.Replace("CmdLine=\"\"" + dir + "/mohsh\\moh_spearhead.EXE\"\"",
				"CmdLine=\"\"" + Application.StartupPath + "\\MapDownload(er!).exe\" MOH SH\""));
			using (Running gb = new Running())
			{
				CheckedListBox games = gb.find<CheckedListBox>("games");
				Assert.Equal(new[] { "Medal of Honor: Allied Assualt", "Medal of Honor: Spearhead", "Medal of Honor: Breakthrough" }, games.Items.Cast<string>());
				Assert.Equal(new[] { 1 }, games.CheckedIndices.Cast<int>());
			}
		}
	}
}
