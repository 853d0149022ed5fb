using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using StaticFunctions;
using Games;

namespace MapDownloader
{
	/// <summary>
	/// MapDownload(er!) start. A game browser runs it as "MapDownload(er!).exe MOH AA +connect ip:port ...":
	/// it asks the server for its maps, downloads those the user lacks, then launches the game.
	/// </summary>
	public class DownloadProgress : System.Windows.Forms.Form
	{
		private static Color normall = Color.Black;
		private static Color error = Color.Red;
		private string[] paramaters;

		private System.Windows.Forms.Label status;
		private System.Windows.Forms.ProgressBar bar;
		private delegate void AddMsgCallback(string msg, Color foreColor);
		private delegate void ShowProgressCallback(int bytesDownloaded, int totalBytes);

		public DownloadProgress(string[] paramaters)
		{
			this.paramaters = paramaters;
			this.status = new Label();
			this.status.Location = new Point(8, 8);
			this.status.Size = new Size(368, 40);
			this.bar = new ProgressBar();
			this.bar.Location = new Point(8, 56);
			this.bar.Size = new Size(368, 20);
			this.ClientSize = new Size(384, 84);
			this.Controls.Add(this.status);
			this.Controls.Add(this.bar);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "MapDownload(er!)";
			this.Load += new EventHandler(this.DownloadProgress_Load);
		}

		[STAThread]
		static void Main(string[] paramaters)
		{
			Application.Run(new DownloadProgress(paramaters));
		}

		private void DownloadProgress_Load(object sender, EventArgs e)
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.checkMaps));
		}

		private void checkMaps(object param)
		{
			Games.Game g = SelectGame.selectGame(this.paramaters);
			if (g == null)
			{
				this.addMsg("Error - no game given, the parameters must start with MOH AA, MOH SH or MOH BT", error);
				Thread.Sleep(2500);
				// exits from the form's own thread: under Mono an exit from a pool thread may not end its loop
				this.Invoke(new MethodInvoker(Application.Exit));
				return;
			}
			try
			{
				// downloadAll launches the game and exits once the downloads are done
				if (this.downloadMissingMaps(g, g.parseParamaters(this.paramaters)))
					return;
				g.launchGame();
			}
			catch (Exception e)
			{
				Functions.logError(e);
				this.addMsg("Error - " + e.Message, error);
				Thread.Sleep(2500);
			}
			this.Invoke(new MethodInvoker(Application.Exit));
		}

		/// <summary>
		/// Starts downloading the server's maps that the user lacks. False when there is nothing to
		/// download or the maps can't be checked, and the game is to be launched at once.
		/// </summary>
		private bool downloadMissingMaps(Games.Game g, string[] host)
		{
			if (host[0] == null)
				return this.cantCheck("Error - no server address in the parameters");

			this.addMsg("Asking " + host[0] + ":" + host[1] + " for its maps...", normall);
			string queryResult;
			try
			{
				UdpClient udp = new UdpClient();
				udp.Client.ReceiveTimeout = 5000;
				udp.Connect(host[0], int.Parse(host[1]));
				byte[] query = g.getQueryString();
				udp.Send(query, query.Length);
				IPEndPoint from = null;
				queryResult = new ASCIIEncoding().GetString(udp.Receive(ref from));
				udp.Close();
			}
			catch (SocketException e)
			{
				Functions.logError(e);
				return this.cantCheck("Error - the server did not answer");
			}

			// parseQueryResult sets the current map that getRequiredMaps reads
			string[] serverMaps = g.parseQueryResult(queryResult);
			string[][] userMaps = Functions.readMapRecords(g.getMapsCollectionFileName());
			if (userMaps == null)
				return this.cantCheck("Error - could not read " + g.getMapsCollectionFileName());
			string[] requiredMaps = g.getRequiredMaps(userMaps, serverMaps);
			if (requiredMaps.Length == 0)
				return false;

			string server = g.getDownloadServer(queryResult);
			string[][] serverList = Functions.readMapRecords(server + "/" + g.getDownloadableMapsFileName());
			if (serverList == null)
				return this.cantCheck("Error - could not read the map list of " + server);

			Downloader downloader = new Downloader(server, g, true);
			for (int i = 0; i < requiredMaps.Length; i++)
			{
				for (int j = 0; j < serverList.Length; j++)
				{
					if (serverList[j][0].ToLower().Equals(requiredMaps[i]))
					{
						downloader.addMap(serverList[j]);
						downloader.addFile(serverList[j][1]);
					}
				}
			}
			downloader.getEvents().start += new DownloaderEvents.Start(this.started);
			downloader.getEvents().recieve += new DownloaderEvents.Recieve(this.recieved);
			downloader.getEvents().finish += new DownloaderEvents.Finish(this.finished);
			ThreadPool.QueueUserWorkItem(new WaitCallback(downloader.downloadAll));
			return true;
		}

		private bool cantCheck(string msg)
		{
			this.addMsg(msg + ", so its maps can't be checked. Launching the game...", error);
			Thread.Sleep(2500);
			return false;
		}

		#region downloader events
		private void started(object sender, StartInfo e)
		{
			this.addMsg("Downloading " + e.FileName + " (" + e.CurrentFileIndex + " of " + e.TotalFiles + ") to " + e.TargetPath, normall);
		}

		private void recieved(object sender, DataInfo e)
		{
			this.Invoke(new ShowProgressCallback(this.showProgress), new Object[] {e.BytesDownloaded, e.TotalBytes});
		}

		private void finished(object sender, FinishInfo e)
		{
			this.addMsg(e.Message, e.IsError ? error : normall);
			// keeps an error on screen before the next message replaces it
			if (e.IsError)
				Thread.Sleep(2500);
		}
		#endregion

		#region messaging methods
		// called from pool threads, so each moves to the UI thread
		private void addMsg(string msg, Color foreColor)
		{
			this.Invoke(new AddMsgCallback(this.displayMessage), new Object[] {msg, foreColor});
		}

		private void displayMessage(string msg, Color foreColor)
		{
			this.status.Text = msg;
			this.status.ForeColor = foreColor;
		}

		private void showProgress(int bytesDownloaded, int totalBytes)
		{
			// a response with no length reports -1
			if (totalBytes > 0)
			{
				this.bar.Maximum = totalBytes;
				this.bar.Value = Math.Min(bytesDownloaded, totalBytes);
			}
		}
		#endregion
	}
}
