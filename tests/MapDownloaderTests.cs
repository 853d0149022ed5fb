using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MapDownloader;
using StaticFunctions;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	/// <summary>
	/// MapDownload(er!).exe run as a browser starts it, against the stand-in game server and the
	/// map download server (python3 -m http.server over the sandbox's www folder, on port 80).
	/// </summary>
	public class MapDownloaderTests
	{
		/// <summary>
		/// The same port is passed to GameServer.exe and used by the readiness probe.
		/// </summary>
		const string address = "127.0.0.1:12203";

		/// <summary>
		/// The constructor returns only once ready answers true. Dispose kills the process and
		/// waits for it to exit, so the next test can start its own server on the same port.
		/// </summary>
		class Server : IDisposable
		{
			Process process;

			public Server(string file, string arguments, Func<bool> ready)
			{
				process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false });
				Machine.waitFor(ready);
			}

			public void Dispose()
			{
				process.Kill();
				process.WaitForExit();
			}
		}

		static Server gameServer(string mapList, string mapName)
		{
			// Arguments are the port followed by key and value pairs; mapserver points at the
			// folder served by mapServer.
			return new Server(AppDomain.CurrentDomain.BaseDirectory + "/GameServer.exe",
				"12203 sv_maplist \"" + mapList + "\" mapname " + mapName + " mapserver http://localhost/maps sv_hostname Test", () =>
			{
				using (UdpClient udp = new UdpClient())
				{
					// A 200 ms receive timeout throws SocketException when there is no answer,
					// which returns false so that waitFor asks again.
					udp.Client.ReceiveTimeout = 200;
					udp.Connect(IPAddress.Loopback, 12203);
					byte[] query = new Games.MOHAA().getQueryString();
					udp.Send(query, query.Length);
					try { IPEndPoint from = null; return udp.Receive(ref from).Length > 0; }
					catch (SocketException) { return false; }
				}
			});
		}

		static Server mapServer(string dir)
		{
			return new Server("python3", "-m http.server 80 --bind 127.0.0.1 --directory " + dir + "/www", () =>
			{
				try { new TcpClient("127.0.0.1", 80).Close(); return true; }
				catch (SocketException) { return false; }
			});
		}

		/// <summary>
		/// Creates the records file with the single entry town, in user-town.pk3, so town counts as
		/// installed. Returns dir unchanged so that it can wrap Machine.make.
		/// </summary>
		static string userRecords(string dir)
		{
			Functions.createXml(@"Map Records\MOHusermaps.xml");
			Functions.appendMapRecords(@"Map Records\MOHusermaps.xml", new[] { new[] { "town", "user-town.pk3" } });
			return dir;
		}

		/// <summary>Runs the program to its end; returns the last message it showed.</summary>
		static string run(params string[] paramaters)
		{
			// Stays null if the status label never changes; otherwise it ends up holding the last
			// text set.
			string shown = null;
			using (Running md = new Running(false, () =>
			{
				DownloadProgress form = new DownloadProgress(paramaters);
				Label status = form.Controls.OfType<Label>().Single();
				status.TextChanged += (s, e) => shown = status.Text;
				return form;
			}))
				md.waitForExit();
			return shown;
		}

		static string launches(string folder)
		{
			Machine.waitFor(() => File.Exists(folder + "/launch.txt"));
			// The short wait lets the writer finish a file that has only just appeared.
			Thread.Sleep(200);
			return File.ReadAllText(folder + "/launch.txt");
		}

		/// <summary>The program started as a browser starts it, run to its end.</summary>
		static void start(string paramaters)
		{
			Process md = Process.Start(new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + "/MapDownload(er!).exe", paramaters) { UseShellExecute = false });
			// Fails if the program has not exited within 60 seconds.
			Assert.True(md.WaitForExit(60000));
		}

		[Fact]
		public void downloadsTheMissingMapsRecordsThemAndLaunchesTheGame()
		{
			string dir = userRecords(Machine.make());
			// The server lists town and river and is playing river; the user records only town, so
			// river must be fetched from www/maps.
			using (gameServer("dm/town dm/river", "dm/river"))
			using (mapServer(dir))
				start("MOH AA +connect " + address + " +set name x");
			Assert.Equal(File.ReadAllBytes(dir + "/www/maps/user-river.pk3"), File.ReadAllBytes(dir + "/mohaa/main/user-river.pk3"));
			// The new record is appended after the existing town entry.
			Assert.Equal(new[] { new[] { "town", "user-town.pk3" }, new[] { "river", "user-river.pk3" } }, Functions.readMapRecords(@"Map Records\MOHusermaps.xml"));
			// The game is started with the parameters that follow "MOH AA", one line per launch.
			Assert.Equal("MOHAA.exe in " + dir + "/mohaa: +connect " + address + " +set name x\n", launches(dir + "/mohaa"));
		}

		[Fact]
		public void withNothingMissingItLaunchesAtOnce()
		{
			string dir = userRecords(Machine.make());
			using (gameServer("dm/town", "dm/town"))
				start("MOH SH +connect " + address);
			Assert.Equal("moh_spearhead.EXE in " + dir + "/mohsh: +connect " + address + "\n", launches(dir + "/mohsh"));
			Assert.False(File.Exists("Error log.txt"));
		}

		[Fact]
		public void failuresAreShownAndTheGameStillLaunches()
		{
			string dir = userRecords(Machine.make());
			// Q3 is not a known title, so there is no launch at all.
			Assert.Equal("Error - no game given, the parameters must start with MOH AA, MOH SH or MOH BT", run("Q3", "+connect", address));
			Assert.False(File.Exists(dir + "/mohaa/launch.txt"));

			Assert.StartsWith("Error - no server address in the parameters, so its maps can't be checked", run("MOH", "AA"));
			Assert.StartsWith("Error - the server did not answer", run("MOH", "AA", "+connect", address));
			using (gameServer("dm/river", "dm/river"))
			{
				// Only the game server runs here, so fetching the map list fails.
				Assert.StartsWith("Error - could not read the map list of http://localhost/maps", run("MOH", "AA", "+connect", address));
				File.Delete("Map Records/MOHusermaps.xml");
				// With the records file deleted, reading the records is the step that fails.
				Assert.StartsWith(@"Error - could not read Map Records\MOHusermaps.xml", run("MOH", "AA", "+connect", address));
			}
			// The four runs that name MOH AA each still launch and end their line with '\n', so
			// splitting the file gives 5 parts, the last one empty.
			Machine.waitFor(() => File.ReadAllText(dir + "/mohaa/launch.txt").Split('\n').Length == 5);
		}
	}
}
