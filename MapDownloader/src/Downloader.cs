/*
 * Downloads a queue of map files over HTTP into the game's map folder, one at a time, and reports
 * progress through DownloaderEvents. Callers queue file names with addFile and map records with
 * addMap, then call downloadAll. For each file, downloadAll runs downloadFile and waits for it to
 * finish. On success it appends the map records tied to that file to the game's maps collection
 * file. After the last file it optionally launches the game and then exits the application.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Windows.Forms;
using StaticFunctions;
using Games;

namespace MapDownloader
{
	public class Downloader
	{
		private string remoteServer;
		private string localDir;
		private Game g;

		private ArrayList files;
		/// <summary>
		/// Each entry is a string array: element 0 is the key used to drop duplicates, and element
		/// 1 is the file name that downloadAll matches against.
		/// </summary>
		private ArrayList resultingMaps;

		private bool launchGame;

		private DownloaderEvents events;

		public Downloader(string remoteServer, Game g, bool launchGame)
		{
			this.files = new ArrayList();
			this.resultingMaps = new ArrayList();
			this.remoteServer = remoteServer;
			this.localDir = g.getBasepath() + "\\" + g.getMapFolder();
			this.launchGame = launchGame;
			this.g = g;
			this.events = new DownloaderEvents();
		}

		public DownloaderEvents getEvents()
		{
			return events;
		}

		/// <summary>
		/// Skips a name that is already queued, using an exact case-sensitive match, so each file
		/// is downloaded at most once per run.
		/// </summary>
		public void addFile(string filename)
		{
			for(int i = 0; i < files.Count; i++)
			{
				if( ((string)files[i]).Equals(filename) )
				{
					return;
				}
			}

			files.Add(filename);
		}

		/// <summary>
		/// Deduplicates on map[0] only, so a second record with the same first element is dropped
		/// even if its file name differs.
		/// </summary>
		public void addMap(string[] map)
		{
			for(int i = 0; i < resultingMaps.Count; i++)
			{
				if( ((string[])resultingMaps[i])[0].Equals(map[0]) )
				{
					return;
				}
			}

			resultingMaps.Add(map);
		}
		
		private delegate bool DownloadFile(string remoteFile);

		public void downloadAll(object controlCollections)
		{
			DownloadFile df = new DownloadFile(downloadFile);
			for(int i = 0; i < files.Count; i++)
			{
				events.onStart((string)files[i], i + 1, files.Count, g.getBasepath() + "\\" + g.getMapFolder());

				// BeginInvoke followed by the wait runs each download on a pool thread while
				// keeping the files strictly sequential; EndInvoke then yields downloadFile's
				// result.
				IAsyncResult ar = df.BeginInvoke((string)files[i], null, null);
				ar.AsyncWaitHandle.WaitOne();

				if( df.EndInvoke(ar) )
				{
					events.onFinish("File " + files[i] + " downloaded successfully", false);

					// Picks only the records whose element 1 equals this file, e.g. for "a.zip" it
					// takes {"x","a.zip"} but not {"y","b.zip"}.
					ArrayList downloadedMapRecords = new ArrayList();
					for(int j = 0; j < resultingMaps.Count; j++)
					{
						if( ((string)files[i]).Equals(((string[])resultingMaps[j])[1]) )
							downloadedMapRecords.Add(resultingMaps[j]);
					}

					if( !Functions.appendMapRecords(g.getMapsCollectionFileName(), (string[][])downloadedMapRecords.ToArray(typeof(string[]))) )
					{
						events.onFinish("Error - could not append downloaded file to the obtained files list", true);
					}
				}
				else
				{
					events.onFinish("Error - File " + files[i] + " failed to download", true);
				}
			}

			if( launchGame )
			{
				events.onFinish("Download/s complete, Launching game", false);
				g.launchGame();
			}
			else
			{
				events.onFinish("Download/s complete, exiting map download(er!)", false);
			}

			// Reached after the final message whether or not any file failed.
			Application.Exit();
		}

		/// <summary>
		/// Copies the response body in 1024-byte chunks to the checked local path, raising
		/// onRecieve after every read with the running total and the reported length. Returns true
		/// only when nothing threw and the total equals that length.
		/// </summary>
		public bool downloadFile(string filename)
		{
			int			bytesProcessed = 0;
			int			remoteFile_length = 0;
			Stream		remoteStream = null;
			Stream		localStream = null;
			HttpWebResponse response = null;
			bool		retVal = false;
			
			try
			{
				string localPath = resolveLocalPath(filename);
				if( localPath == null )
					return false;

				WebRequest request = WebRequest.Create(remoteServer + "/" + filename);

				if ( request != null ){
					response = (HttpWebResponse)request.GetResponse();

					if ( response != null ){
						remoteStream = response.GetResponseStream();

						// A length outside int range makes the parse throw, and the catch turns
						// that into failure.
						remoteFile_length = int.Parse(response.ContentLength.ToString());

						localStream = File.Create(localPath);

						byte[] buffer = new byte[1024];
						int bytesRead;
						do
						{
							// The final read returns 0, writes nothing, and still raises one last
							// progress event at the full total.
							bytesRead = remoteStream.Read(buffer, 0 , buffer.Length);
							localStream.Write(buffer, 0, bytesRead);
							bytesProcessed += bytesRead;

							events.onRecieve(bytesProcessed, remoteFile_length);
						}while(bytesRead > 0);
						
						retVal = true;
					}
				}
			}
			catch( Exception )
			{
				retVal = false;
			}
			finally
			{
				// Runs even after a normal loop exit, so a body of 900 bytes against a reported
				// 1024 still reports failure.
				if( bytesProcessed != remoteFile_length )
					retVal = false;

				if( response != null )
					response.Close();

				if( remoteStream != null )
					remoteStream.Close();

				if( localStream != null )
					localStream.Close();
			}

			return retVal;
		}

		/// <summary>
		/// Returns the full path of filename inside localDir, or null if it resolves outside it,
		/// e.g. "../x.bsp", so no request is made. The trailing separator on baseDir stops a
		/// sibling folder such as "maps2" from passing the check for "maps".
		/// </summary>
		private string resolveLocalPath(string filename)
		{
			string baseDir = Path.GetFullPath(localDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string target = Path.GetFullPath(localDir + "/" + filename);
			if( !target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) )
				return null;
			return target;
		}
	}
	
	/// <summary>
	/// Each on* method builds the matching argument object and raises its event with this instance
	/// as sender.
	/// </summary>
	public class DownloaderEvents 
    { 
		public delegate void Recieve(object sender, DataInfo e); 
		public delegate void Start(object sender, StartInfo e);
		public delegate void Finish(object sender, FinishInfo e);

		public event Recieve recieve; 
		public event Start start;
		public event Finish finish;

		public void onStart(string fileName, int currentFileIndex, int totalFiles, string targetPath)
		{
			start(this, new StartInfo(fileName, currentFileIndex, totalFiles, targetPath));
		}

		public void onFinish(string msg, bool isError)
		{
			finish(this, new FinishInfo(msg, isError));
		}

		public void onRecieve(int bytesProcessed, int fileSize)
		{
			recieve(this, new DataInfo(bytesProcessed, fileSize));
		}
    } 
    
    public class DataInfo : EventArgs 
    {
		private int bytesDownloaded;
		private int totalBytes;

        public DataInfo(int bytesDownloaded, int totalBytes)
		{
			this.bytesDownloaded = bytesDownloaded;
			this.totalBytes = totalBytes;
		}

		public int BytesDownloaded{
			get{
				return bytesDownloaded;
			}
		}
		public int TotalBytes{
			get{
				return totalBytes;
			}
		}
	} 
    
        
    /// <summary>
    /// CurrentFileIndex is 1-based because downloadAll passes i + 1.
    /// </summary>
    public class StartInfo : EventArgs 
    { 
		private string fileName;
		private int currentFileIndex;
		private int totalFiles;
		private string targetPath;

		public StartInfo(string fileName, int currentFileIndex, int totalFiles, string targetPath)
		{
			this.fileName			= fileName;
			this.currentFileIndex	= currentFileIndex;
			this.totalFiles			= totalFiles;
			this.targetPath			= targetPath;
		}

		public string FileName{
			get{
				return fileName;
			}
		}

		public int CurrentFileIndex{
			get{
				return currentFileIndex;
			}
		}

		public int TotalFiles{
			get{
				return totalFiles;
			}
		}

		public string TargetPath{
			get{
				return targetPath;
			}
		}
    } 
    
    /// <summary>
    /// downloadAll sends these both for each file's result and for the closing status message.
    /// </summary>
    public class FinishInfo : EventArgs {

		private string message;
		private bool	isError;

        public FinishInfo(string message, bool isError){
			this.message = message;
			this.isError = isError;
		}

		public string Message{
			get{
				return message;
			}
		}

		public bool IsError{
			get{
				return isError;
			}
		}
	} 
}
