/*
 * Tests of the maps page: selecting the first game fills "mapGrid" from the records, and the scan
 * button rescans the title folders. The grid rows are compared as sorted "name filename" strings.
 * scan waits for the button's text to change twice, once when the scan starts and once when it
 * ends, before the grid is read.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	public class MapTests
	{
		static string[] grid(Running gb)
		{
			DataGrid grid = gb.find<DataGrid>("mapGrid");
			// The row count is read through the form's BindingContext for the grid's DataSource.
			int rows = gb.form.BindingContext[grid.DataSource].Count;
			return Enumerable.Range(0, rows).Select(i => grid[i, 0] + " " + grid[i, 1]).OrderBy(r => r).ToArray();
		}

		static void choose(Running gb)
		{
			gb.ui(() => gb.find<TabControl>("pageTab").SelectedIndex = 1);
			gb.ui(() => gb.find<ComboBox>("gameSelect").SelectedIndex = 0);
			Machine.waitFor(() => gb.find<DataGrid>("mapGrid").CaptionText == "Maps Installed : Medal of Honor series");
		}

		static void scan(Running gb)
		{
			Button button = gb.find<Button>("mapScan");
			// "Halt scan", then "Scan for maps": each counts only when set on the form's thread.
			int shown = 0;
			// Text set from another thread needs Invoke and is not counted.
			EventHandler count = (s, e) => shown += button.InvokeRequired ? 0 : 1;
			button.TextChanged += count;
			gb.ui(() => button.PerformClick());
			Machine.waitFor(() => shown == 2);
			// Removing the handler makes the next scan count from zero.
			button.TextChanged -= count;
		}

		[Fact]
		public void choosingTheGameShowsItsRecordedMaps()
		{
			Machine.make();
			using (Running gb = new Running())
			{
				choose(gb);
				// town and bridge both come from user-town.pk3; the texture in that archive gives
				// no row.
				Assert.Equal(new[] { "beach user-beach.pk3", "bridge user-town.pk3", "desert user-desert.pk3", "forest user-forest.pk3", "town user-town.pk3" }, grid(gb));
			}
		}

		[Fact]
		public void scanningRewritesTheRecordsAsOftenAsAsked()
		{
			string dir = Machine.make();
			using (Running gb = new Running())
			{
				choose(gb);
				// An archive added after the records were built shows up only after a scan.
				Stubs.Sandbox.writeArchive(dir + "/mohsh/mainta/user-river.pk3", "maps/dm/river.bsp");
				scan(gb);
				Assert.Contains("river user-river.pk3", grid(gb));
				File.Delete(dir + "/mohaa/main/user-town.pk3");
				scan(gb);
				// Deleting user-town.pk3 drops both town and bridge, so the records are rewritten
				// rather than appended to.
				Assert.Equal(new[] { "beach user-beach.pk3", "desert user-desert.pk3", "forest user-forest.pk3", "river user-river.pk3" }, grid(gb));
			}
		}

		[Fact]
		public void aClickDuringAScanHaltsIt()
		{
			Machine.make();
			using (Running gb = new Running())
			{
				choose(gb);
				Button button = gb.find<Button>("mapScan");
				// Clicking again while the text reads "Halt scan" stops the scan while it runs.
				button.TextChanged += (s, e) => { if (button.Text == "Halt scan") button.PerformClick(); };
				gb.ui(() => button.PerformClick());
				Machine.waitFor(() => gb.message.Text.StartsWith("Scan cancelled"));
				Machine.waitFor(() => button.Text == "Scan for maps");
				// The halted scan does not write desert into the records.
				Assert.DoesNotContain("desert", File.ReadAllText("Map Records/MOHusermaps.xml"));
			}
		}

		[Fact]
		public void scanningWithNoGameChosenAsksForOne()
		{
			Machine.make();
			using (Running gb = new Running())
			{
				gb.ui(() => gb.find<TabControl>("pageTab").SelectedIndex = 1);
				// BeginInvoke queues the click without waiting for it to finish.
				gb.form.BeginInvoke((MethodInvoker)(() => gb.find<Button>("mapScan").PerformClick()));
				Machine.waitFor(() => gb.message.Text == "Please select a game to scan!" && gb.message.Visible);
			}
		}

		[Fact]
		public void recordsThatCantBeReadAreReported()
		{
			Machine.make();
			// A folder in place of the records file makes the read fail.
			Directory.CreateDirectory("Map Records/MOHusermaps.xml");
			using (Running gb = new Running(false))
			{
				Machine.waitFor(() => gb.message.Text == "Problem reading Map Records\\MOHusermaps.xml, please check the error log for details");
				// After that failure the browsers list is still enabled.
				Machine.waitFor(() => gb.find<ListBox>("browsers").Enabled);
			}
		}
	}
}
