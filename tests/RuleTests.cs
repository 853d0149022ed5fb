/*
 * Unit tests of the downloader's rules, called directly with no form. They cover parsing the
 * server's status text into map names and the current map, comparing those with the records,
 * picking the title and the server address from the parameters, choosing the download server,
 * refusing bad downloads, and appending to the records file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Games;
using MapDownloader;
using StaticFunctions;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The rules MapDownload(er!).exe rests on: reading the server's status, the maps the user
	/// lacks, the parameters, the download and the records.
	/// </summary>
	public class RuleTests
	{
		[Fact]
		public void parseQueryResultReadsTheServersMaps()
		{
			MOH g = new MOHAA();
			// Names are lower-cased and lose their folder prefix; "bare", which has no folder, is
			// dropped. The current map comes from mapname in the same way.
			Assert.Equal(new[] { "town", "bridge" }, g.parseQueryResult("\xFF\xFF\xFF\xFFstatusResponse\n\\sv_maplist\\dm/Town obj/bridge bare\\mapname\\dm/town\\sv_hostname\\x"));
			Assert.Equal("town", g.getCurrentMap());
			// mapfiles is read like sv_maplist, and a current map that isn't listed is added at
			// the end.
			Assert.Equal(new[] { "a", "b", "current" }, g.parseQueryResult("\\mapfiles\\dm/a dm/b\\mapname\\obj/Current\\g\\1"));
			Assert.Equal("current", g.getCurrentMap());
			Assert.Equal(new[] { "a", "tc1", "tc2" }, g.parseQueryResult("\\sv_maplist\\dm/a\\mapname\\dm/a\\modfiles\\tc/tc1 tc/tc2\\g\\1"));
			// The unlisted current map b comes before the modfiles entries.
			Assert.Equal(new[] { "a", "b", "tc1" }, g.parseQueryResult("\\sv_maplist\\dm/a\\mapname\\dm/b\\modfiles\\tc/tc1\\g\\1"));
		}

		[Fact]
		public void getRequiredMapsLeavesTheMapsTheUserLacks()
		{
			MOH g = new MOHAA();
			string[] serverMaps = g.parseQueryResult("\\sv_maplist\\dm/town dm/river dm/beach\\mapname\\dm/river\\g\\1");
			// Names are matched regardless of case, and a map recorded twice is still only one
			// match. The server's current map, river, is missing, so hasCurrentMap is false.
			Assert.Equal(new[] { "river" }, g.getRequiredMaps(new[] { new[] { "Town", "a.pk3" }, new[] { "beach", "b.pk3" }, new[] { "town", "c.pk3" } }, serverMaps));
			Assert.False(g.hasCurrentMap());
			// Records holding only a name are enough to match.
			Assert.Empty(g.getRequiredMaps(new[] { new[] { "river" }, new[] { "town" }, new[] { "beach" } }, serverMaps));
			Assert.True(g.hasCurrentMap());
			// hasCurrentMap reflects the latest call only.
			g.getRequiredMaps(new[] { new[] { "town" } }, g.parseQueryResult("\\sv_maplist\\dm/town dm/river\\mapname\\dm/river\\g\\1"));
			Assert.False(g.hasCurrentMap());
		}

		[Fact]
		public void theParametersPickTheTitleAndTheServer()
		{
			Assert.IsType<MOHSH>(SelectGame.selectGame(new[] { "MOH", "SH", "+connect", "1.2.3.4:12203" }));
			// The title is found after "MOH" wherever it appears; an unknown title gives null.
			Assert.IsType<MOHBT>(SelectGame.selectGame(new[] { "+set", "MOH", "BT" }));
			Assert.Null(SelectGame.selectGame(new[] { "MOH", "Q3", "+connect", "1.2.3.4:12203" }));
			// The address after +connect is split at ':' into host and port; without +connect both
			// are null.
			Assert.Equal(new[] { "1.2.3.4", "12203" }, new MOHAA().parseParamaters(new[] { "MOH", "AA", "+connect", "1.2.3.4:12203", "+set", "name" }));
			Assert.Equal(new string[2], new MOHAA().parseParamaters(new[] { "MOH", "AA", "+set", "name" }));
		}

		[Fact]
		public void theDownloadServerIsTheStatussMapserverElseTheDefault()
		{
			// The mapserver value is taken whole, parentheses included; with no mapserver key a
			// fixed default is returned.
			Assert.Equal("http://maps.example/moh_(new)", new MOHAA().getDownloadServer("\\mapname\\dm/a\\mapserver\\http://maps.example/moh_(new)\\g\\1"));
			Assert.Equal("http://maps10.example/moh", new MOHAA().getDownloadServer("\\mapserver\\http://maps10.example/moh\\g\\1"));
			Assert.Equal("http://levels.example", new MOHAA().getDownloadServer("\\mapname\\dm/a\\g\\1"));
		}

		[Fact]
		public void downloadFileRefusesNamesOutsideTheMapFolderAndShortBodies()
		{
			string dir = Machine.make();
			// Port 0 picks a free port. The server answers one connection with a Content-Length of
			// 100 but sends only 10 bytes of body.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Thread server = new Thread(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					stream.Read(new byte[4096], 0, 4096);
					byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 100\r\n\r\nonly ten b");
					stream.Write(reply, 0, reply.Length);
				}
			});
			server.Start();
			Downloader downloader = new Downloader("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, new MOHAA(), false);
			downloader.getEvents().recieve += (s, e) => { };

			Assert.False(downloader.downloadFile("../escape.pk3"));
			// The refused name leaves no file in the title's folder either.
			Assert.False(File.Exists(dir + "/mohaa/escape.pk3"));
			// A body shorter than its declared length makes the download fail.
			Assert.False(downloader.downloadFile("short.pk3"));
			server.Join();
			listener.Stop();
		}

		[Fact]
		public void recordsAreAppendedAfterTheOldOnesAndUnreadableOnesAreLeftAlone()
		{
			Machine.make();
			string records = @"Map Records\MOHusermaps.xml";
			// Before createXml there is no records file: reading gives null, and appending fails
			// and writes "!ERROR ENTRY" to Error log.txt.
			Assert.Null(Functions.readMapRecords(records));
			Assert.False(Functions.appendMapRecords(records, new[] { new[] { "town", "a.pk3" } }));
			Assert.Contains("!ERROR ENTRY", File.ReadAllText("Error log.txt"));

			Assert.True(Functions.createXml(records));
			Assert.Empty(Functions.readMapRecords(records));
			Assert.True(Functions.appendMapRecords(records, new[] { new[] { "town", "a.pk3" } }));
			Assert.True(Functions.appendMapRecords(records, new[] { new[] { "river", "b.pk3" }, new[] { "beach", "b.pk3" } }));
			// Appends keep their order, and two maps may share one file name.
			Assert.Equal(new[] { new[] { "town", "a.pk3" }, new[] { "river", "b.pk3" }, new[] { "beach", "b.pk3" } }, Functions.readMapRecords(records));
			// An entry with three fields is refused, and none of it is added.
			Assert.False(Functions.appendMapRecords(records, new[] { new[] { "lake", "c.pk3", "extra" } }));
			Assert.Equal(3, Functions.readMapRecords(records).Length);

			File.WriteAllText("Map Records/MOHusermaps.xml", "<MapDownloaderXml><map>");
			Assert.False(Functions.appendMapRecords(records, new[] { new[] { "town", "a.pk3" } }));
			// A records file that can't be parsed is left exactly as it was.
			Assert.Equal("<MapDownloaderXml><map>", File.ReadAllText("Map Records/MOHusermaps.xml"));
		}
	}
}
