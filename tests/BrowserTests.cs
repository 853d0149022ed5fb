/*
 * UI tests that drive the running form through Running: they pick a browser in the "browsers"
 * list, check titles in "games" and press "apply", then read every browser's config file. The
 * checked titles are kept per browser, so the tests switch between browsers and then come back to
 * see what each one holds.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	public class BrowserTests
	{
		/// <summary>
		/// The launcher path that browsers are expected to hold: the startup folder, a backslash,
		/// then the exe name.
		/// </summary>
		static readonly string launcher = Application.StartupPath + "\\MapDownload(er!).exe";

		static int[] checkedTitles(Running gb, int browser)
		{
			// Selects another browser first so that the next line really changes SelectedIndex and
			// the games list is reloaded; for browser 2 this selects 0 and then 2.
			gb.ui(() => gb.find<ListBox>("browsers").SelectedIndex = (browser + 1) % 3);
			gb.ui(() => gb.find<ListBox>("browsers").SelectedIndex = browser);
			return gb.find<CheckedListBox>("games").CheckedIndices.Cast<int>().ToArray();
		}

		[Fact]
		public void checkingATitleEnablesItAndUncheckingDisablesItForEachBrowser()
		{
			Machine.make();
			using (Running gb = new Running())
			{
				CheckedListBox games = gb.find<CheckedListBox>("games");
				for (int browser = 0; browser < 3; browser++)
				{
					// No browser starts with a title checked. Checking titles 1 and 2 and then
					// unchecking 2 must leave only 1 after switching away and back.
					Assert.Empty(checkedTitles(gb, browser));
					gb.ui(() => { games.SetItemChecked(1, true); games.SetItemChecked(2, true); games.SetItemChecked(2, false); });
					Assert.Equal(new[] { 1 }, checkedTitles(gb, browser));
				}
			}
		}

		[Fact]
		public void applyWritesEveryBrowsersConfigAndExits()
		{
			string dir = Machine.make();
			using (Running gb = new Running())
			{
				for (int browser = 0; browser < 3; browser++)
				{
					// Selects this browser before checking Breakthrough, index 2, so the check
					// applies to it.
					checkedTitles(gb, browser);
					gb.ui(() => gb.find<CheckedListBox>("games").SetItemChecked(2, true));
				}
				gb.ui(() => gb.find<Button>("apply").PerformClick());
				// Apply writes the files and then hides the form, so the test waits for that
				// before reading them.
				Machine.waitFor(() => !gb.form.Visible);
			}
			Assert.Contains("[Medal Of Honor Breakthrough]\r\nCmdLine=\"\"" + launcher + "\" MOH BT\"", File.ReadAllText(dir + "/ase/profile.ini"));
			Assert.Contains("LauncherExe=MapDownload(er!).exe\r\nLaunch=%UA_LAUNCHER_EXE_PATH% MOH BT +set", File.ReadAllText(dir + "/xfire/xfire_games.ini"));
			Assert.Contains("[mohaab]\r\nexepath=" + launcher, File.ReadAllText(dir + "/gamespy/profiles/svcdata.cfg"));
			Assert.Contains("[mohaab]\r\nextra_cmdline=MOH BT\r\n", File.ReadAllText(dir + "/gamespy/profiles/player/servers.cfg"));
		}

		[Fact]
		public void withNoBrowserInstalledItSaysSoAndStaysOpen()
		{
			Machine.make();
			// Deleting the three browsers' registry keys leaves none detected.
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\UDP Soft");
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\GameSpy");
			Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\xfire.exe");
			using (Running gb = new Running(false))
			{
				Machine.waitFor(() => gb.message.Text == "No supported browsers were detected on your system");
				Assert.True(gb.form.Visible);
				Assert.False(gb.find<ListBox>("browsers").Enabled);
			}
		}
	}
}
