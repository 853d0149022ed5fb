using System;

// standard windows paramaters
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Microsoft.Win32;


// classes
using StaticFunctions;
using ICSharpCode.SharpZipLib.Zip;


/// <summary> 
/// GameBrowserConfig(er!) interface.
/// This create the user interface & handles any UI related stuff.
/// Any major functional/non UI related methods are broken out into seperate classes
/// depending on logicall grouping
/// </summary>

namespace GBConfig
{
	public class Interface : System.Windows.Forms.Form
	{
		// locations
		const string regPath = "software\\mapdownloader";
		/// <summary>
		/// The full registry path with the value name is passed to Browser, while regPath and
		/// regKey are used for direct registry reads and writes.
		/// </summary>
		const string fullRegPath = @"HKEY_CURRENT_USER\Software\MapDownloader\path";
		const string regKey = "path";
		string basePath;
			
		// misc
		private Games.Game[] installedGames;
		private Games.Game[] installedBaseGames;
		private Browser[] installedBrowsers;
		private MapCollection maps;
		private bool isScanning = false;
		private bool haltScan = false;
		private static Color normall = Color.Black;
		private static Color error = Color.Red;
		const string mdExeName = "MapDownload(er!).exe";

		// cross thread stuff
		private MethodInvoker callDataBind;
		private MethodInvoker callHideMsg;
		private MethodInvoker callEnableControls;
		private AddMsgCallback addMsgCallback;
		private ScanDelegate scanDelegate;
		private ReadDelegate readDelegate;
		private AddBrowserCallback addBrowserCallback;
		private IAsyncResult ar;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region ui
		private System.Windows.Forms.Label l;
		private System.Windows.Forms.CheckedListBox games;
		private System.Windows.Forms.ListBox browsers;
		private System.Windows.Forms.Button apply;
		private System.Windows.Forms.TabPage browserConfig;
		private System.Windows.Forms.TabPage installedMaps;
		private System.Windows.Forms.ComboBox gameSelect;
		private System.Windows.Forms.DataGrid mapGrid;
		private System.Windows.Forms.Button mapScan;
		private System.Windows.Forms.ToolTip tip;
		// delegated methods
		private delegate void AddBrowserCallback(object item);
		private delegate void AddGameCallback(object item);
		private delegate void AddMsgCallback(string msg, Color foreColor);
		private delegate void ReadDelegate(Games.Game baseGame);
		private delegate void ScanDelegate(Games.Game baseGame);
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TabControl pageTab;
		private bool hasLoaded = false;
		#endregion

		#region constructor/ disposer
		public Interface()
		{
			// Required designer code.
			InitializeComponent();


		}

		/// <summary>
		/// Disposes things we have created
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Interface));
			this.browsers = new System.Windows.Forms.ListBox();
			this.games = new System.Windows.Forms.CheckedListBox();
			this.apply = new System.Windows.Forms.Button();
			this.pageTab = new System.Windows.Forms.TabControl();
			this.browserConfig = new System.Windows.Forms.TabPage();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.installedMaps = new System.Windows.Forms.TabPage();
			this.mapScan = new System.Windows.Forms.Button();
			this.mapGrid = new System.Windows.Forms.DataGrid();
			this.gameSelect = new System.Windows.Forms.ComboBox();
			this.tip = new System.Windows.Forms.ToolTip(this.components);
			this.pageTab.SuspendLayout();
			this.browserConfig.SuspendLayout();
			this.installedMaps.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mapGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// browsers
			// 
			this.browsers.Enabled = false;
			this.browsers.Location = new System.Drawing.Point(8, 16);
			this.browsers.Name = "browsers";
			this.browsers.Size = new System.Drawing.Size(160, 121);
			this.browsers.TabIndex = 0;
			this.browsers.SelectedIndexChanged += new System.EventHandler(this.browsersChanged);
			// 
			// games
			// 
			this.games.CheckOnClick = true;
			this.games.Location = new System.Drawing.Point(176, 16);
			this.games.Name = "games";
			this.games.Size = new System.Drawing.Size(192, 154);
			this.games.TabIndex = 1;
			this.games.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.gameChecked);
			// 
			// apply
			// 
			this.apply.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.apply.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.apply.Location = new System.Drawing.Point(16, 152);
			this.apply.Name = "apply";
			this.apply.Size = new System.Drawing.Size(144, 24);
			this.apply.TabIndex = 2;
			this.apply.Text = "Apply changes and exit";
			this.apply.Click += new System.EventHandler(this.apply_Click);
			// 
			// pageTab
			// 
			this.pageTab.Controls.Add(this.browserConfig);
			this.pageTab.Controls.Add(this.installedMaps);
			this.pageTab.Location = new System.Drawing.Point(0, 0);
			this.pageTab.Name = "pageTab";
			this.pageTab.SelectedIndex = 0;
			this.pageTab.Size = new System.Drawing.Size(392, 232);
			this.pageTab.TabIndex = 6;
			// 
			// browserConfig
			// 
			this.browserConfig.Controls.Add(this.label2);
			this.browserConfig.Controls.Add(this.label1);
			this.browserConfig.Controls.Add(this.browsers);
			this.browserConfig.Controls.Add(this.games);
			this.browserConfig.Controls.Add(this.apply);
			this.browserConfig.Location = new System.Drawing.Point(4, 22);
			this.browserConfig.Name = "browserConfig";
			this.browserConfig.Size = new System.Drawing.Size(384, 206);
			this.browserConfig.TabIndex = 0;
			this.browserConfig.Text = "Configure Browsers";
			this.tip.SetToolTip(this.browserConfig, "Configure what Game Browsers and Games MapDownload(er!) will run under");
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(176, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(192, 16);
			this.label2.TabIndex = 4;
			this.label2.Text = "Games";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(144, 16);
			this.label1.TabIndex = 3;
			this.label1.Text = "Game Browsers";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// installedMaps
			// 
			this.installedMaps.Controls.Add(this.mapScan);
			this.installedMaps.Controls.Add(this.mapGrid);
			this.installedMaps.Controls.Add(this.gameSelect);
			this.installedMaps.Location = new System.Drawing.Point(4, 22);
			this.installedMaps.Name = "installedMaps";
			this.installedMaps.Size = new System.Drawing.Size(384, 206);
			this.installedMaps.TabIndex = 1;
			this.installedMaps.Text = "Installed Maps";
			this.tip.SetToolTip(this.installedMaps, "Scan for game maps and view maps currently installed on your machine");
			// 
			// mapScan
			// 
			this.mapScan.Location = new System.Drawing.Point(288, 8);
			this.mapScan.Name = "mapScan";
			this.mapScan.Size = new System.Drawing.Size(88, 21);
			this.mapScan.TabIndex = 2;
			this.mapScan.Text = "Scan for maps";
			this.mapScan.Click += new System.EventHandler(this.mapScan_Click);
			// 
			// mapGrid
			// 
			this.mapGrid.AllowNavigation = false;
			this.mapGrid.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.mapGrid.DataMember = "";
			this.mapGrid.FlatMode = true;
			this.mapGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.mapGrid.Location = new System.Drawing.Point(8, 40);
			this.mapGrid.Name = "mapGrid";
			this.mapGrid.ParentRowsVisible = false;
			this.mapGrid.PreferredColumnWidth = 173;
			this.mapGrid.ReadOnly = true;
			this.mapGrid.RowHeadersVisible = false;
			this.mapGrid.SelectionBackColor = System.Drawing.SystemColors.ControlLightLight;
			this.mapGrid.Size = new System.Drawing.Size(368, 136);
			this.mapGrid.TabIndex = 1;
			// 
			// gameSelect
			// 
			this.gameSelect.Enabled = false;
			this.gameSelect.Location = new System.Drawing.Point(8, 8);
			this.gameSelect.Name = "gameSelect";
			this.gameSelect.Size = new System.Drawing.Size(272, 21);
			this.gameSelect.TabIndex = 0;
			this.gameSelect.Text = "Select a game";
			this.gameSelect.SelectedIndexChanged += new System.EventHandler(this.gameSelect_SelectedIndexChanged);
			// 
			// tip
			// 
			this.tip.AutomaticDelay = 100;
			this.tip.AutoPopDelay = 10000;
			this.tip.InitialDelay = 100;
			this.tip.ReshowDelay = 20;
			// 
			// Interface
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(386, 208);
			this.Controls.Add(this.pageTab);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "Interface";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Game Browser Config(eration!)";
			this.Load += new System.EventHandler(this.GBConfigMenu_Load);
			this.pageTab.ResumeLayout(false);
			this.browserConfig.ResumeLayout(false);
			this.installedMaps.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mapGrid)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region entry point
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] paramaters)
		{
			Application.Run(new Interface());
		}
		#endregion

		#region init stuff
		private void GBConfigMenu_Load(object sender, System.EventArgs e)
		{			
			// initialise messaging
			this.initMsging();

			// init delegates for cross threading
			this.scanDelegate = new ScanDelegate(this.scanForMapsController);
			this.readDelegate = new ReadDelegate(this.readGameRecordFile);
			this.addMsgCallback = new AddMsgCallback(this.displayMessage);
			this.addBrowserCallback = new AddBrowserCallback(this.addBrowser);

			// init tooltips
			tip.SetToolTip(this.mapScan,"Scan the currently selected game for maps.\nThis will scan for new or removed maps and re-generate the user record file");
			tip.SetToolTip(apply,"Apply any changes made and exit.\nThis will write any modifications to the game browser config files and exit the program");
			tip.SetToolTip(this.gameSelect,"Select a game to view what maps you have currently installed");

			//callbacks
			callDataBind = new MethodInvoker(this.dataBind);
			callHideMsg = new MethodInvoker(this.hideMsg);
			callEnableControls =  new MethodInvoker(this.enableControls);

			// kick off async loader
			ThreadPool.QueueUserWorkItem( new WaitCallback( this.checkBrowsers ) );
		}

		private void checkBrowsers (object param)
		{
			// check browser registry key
			this.basePath = this.getRegKey();
			// A null path means the registry check failed and its error message is already on
			// screen. Controls are never enabled in this case.
			if (this.basePath == null)
				return;

			// check what browsers are installed
			this.installedBrowsers = Browser.getInstalledBrowsers(new string[] {mdExeName, fullRegPath, Application.StartupPath});

			// After this early return, browsers and gameSelect stay disabled because
			// enableControls is never called.
			if (this.installedBrowsers.Length == 0)
			{
				this.addMsg("No supported browsers were detected on your system", error);
				return;
			}

			//init browsers
			for (int i=0; i < installedBrowsers.Length;i++)
			{
				// add browser to list items
				this.Invoke(this.addBrowserCallback, new Object[] {installedBrowsers[i].getBrowserName()});

				// read cfg
				if (!this.installedBrowsers[i].readCfgFile())
				{
					this.addMsg("Problem reading one or more config file, please check the error log for more details", error);
					// The pause keeps the error visible before the next message replaces it.
					Thread.Sleep(2500);
				}
			}
			// check installed games
			this.addMsg("Scanning for currently installed games, please wait...", normall);
			Thread.Sleep(400);

			this.installedGames = Games.SelectGame.getGameObjects();
			this.installedBaseGames = Games.SelectGame.getBaseGameObjects();
			for (int i = 0; i < this.installedBaseGames.Length; i++)
			{
				this.Invoke(new AddGameCallback(this.addGame), new Object[] {this.installedBaseGames[i].getGameName()});
				if (!File.Exists(this.installedBaseGames[i].getMapsCollectionFileName()))
				{
					//File not found - scan for maps
					this.addMsg("Building map collection file for " + this.installedBaseGames[i].getGameName() + ", this may take a moment...", normall);
					Thread.Sleep(2000);

					// scan for maps and display progress,
					// wait to finish before continueing
					this.ar = this.scanDelegate.BeginInvoke(
						this.installedBaseGames[i],null,null);
					// This blocks the loader thread until the scan for this base game ends, so the
					// base games are scanned one after another and controls stay disabled until
					// all of them are done.
					ar.AsyncWaitHandle.WaitOne();
				}
			}
			this.hideMsgBox();
			hasLoaded = true;
			this.isScanning = false;
			this.haltScan = false;
			this.Invoke(this.callEnableControls);
		}


		// Read Registry entry if blank or 
		// if it does not equal current path
		// create path in registry
		private string getRegKey()
		{
			string path;
		
			// read registry
			path = Functions.readRegKey(regKey, regPath, "user");
		
			//no entry - create
			if (path == null)
			{
				if (this.createRegKey())
				{
					return Application.StartupPath;
				}
				else
				{
					this.addMsg("Error - could not create new registry key. This program will not run until problem is resolved", error);
					return null;
				}
			}
			else if (!path.Equals(Application.StartupPath))
			{
				// check installed exe
				if (this.checkExeExists())
				{
					if (this.createRegKey())
					{
						return Application.StartupPath;
					}
					else
					{
						this.addMsg("Error - could not create new registry key. This program will not run until problem is resolved", error);
						return null;
					}
				}
				else
				{
					this.addMsg("Error - Cannot find local copy of MapDownload(er!).exe. This program will not run until problem is resolved", error);
					return null;
				}
			}
			else
			{
				// check installed exe
				if (this.checkExeExists())
				{
					return Application.StartupPath;
				}
				else
				{
					this.addMsg("Error - Cannot find local copy of MapDownload(er!).exe. This program will not run until problem is resolved", error);
					return null;
				}
			}
		}

		private bool createRegKey()
		{
			try
			{
				RegistryKey regkey;

				// create new key and full path
				regkey = Registry.CurrentUser.CreateSubKey(regPath);

				// write full path in inc. exe name to regkey
				regkey.SetValue(regKey,Application.StartupPath);
				regkey.Close();
				return true;
			}	
			catch(Exception ex)
			{
				Functions.logError(ex);
			}
			return false;
		}

		private bool checkExeExists()
		{
			if (File.Exists(Application.StartupPath + "\\" + mdExeName))
			{
				return true;
			}
			return false;
		}
		#endregion

		#region event handling for general controls
		// populate game selection on each change
		private void browsersChanged(object sender, EventArgs e)
		{
			this.games.Items.Clear();
			// hasLoaded is false while the list is refilled, so the ItemCheck events raised by
			// Items.Add don't reach gameChecked and toggle the browser's settings.
			this.hasLoaded = false;
			for (int i=0; i < this.installedGames.Length; i++)
			{
				// Entries in the games list line up index for index with installedGames.
				// gameChecked relies on this through e.Index.
				if (this.installedBrowsers[this.browsers.SelectedIndex].isGameEnabled(this.installedGames[i]))
				{
					this.games.Items.Add(installedGames[i].getGameName(),true);
				}
				else
				{
					this.games.Items.Add(installedGames[i].getGameName(),false);
				}
			}
			this.hasLoaded = true;
		}

		// (un)set games depending on if they are checked or not
		private void gameChecked(object sender, ItemCheckEventArgs e)
		{
			if (this.hasLoaded)
			{
				// CurrentValue is the state before the click, so going from Unchecked means the
				// user is enabling the game. Indeterminate is ignored.
				if (e.CurrentValue.ToString().Equals("Unchecked"))
				{
					this.installedBrowsers[this.browsers.SelectedIndex].enableGame(installedGames[e.Index]);
				}
				else if (e.CurrentValue.ToString().Equals("Checked"))
				{
					this.installedBrowsers[this.browsers.SelectedIndex].disableGame(this.installedGames[e.Index]);
				}
			}
		}

		// event handler for clicking the apply button
		private void apply_Click(object sender, EventArgs e)
		{
			// write config files
			this.addMsg("Saving to config files, please wait...", normall);
			Thread.Sleep(400);
			for (int i = 0;i < this.installedBrowsers.Length; i++)
			{
				if (!this.installedBrowsers[i].writeCfgFile())
				{
					this.addMsg("Problem writing to one or more config files, please check the error log for more details", error);
					Thread.Sleep(2500);
				}
			}
			Application.Exit();
		}
		#endregion

		#region Map Scanning
		/// <summary>
		/// main method to initiate scan for base game
		/// </summary>
		/// <param name="baseGame">baseGame must be a Games.Game object</param>
		private void scanForMapsController(Games.Game baseGame)
		{
			this.isScanning = true;
			// This runs on a pool thread, so the controls are changed on the UI thread.
			this.Invoke(new MethodInvoker(delegate
			{
				this.mapScan.Text = "Halt scan";
				this.tip.SetToolTip(this.mapScan,"Click to end the scan\nScan may not exit immedietly, you may may to wait a few seconds...");
				this.gameSelect.Enabled = false;
			}));

			// Single games within a base game eg. Q3 for base Quake III Arena
			Games.Game[] games = baseGame.getSubGames();
			// The collection file is created before any sub game is scanned. Each sub game then
			// appends its records to it, so a cancelled scan leaves a partial file.
			Functions.createXml(baseGame.getMapsCollectionFileName());

			// for each sub game
			for(int j=0;j<games.Length;j++)
			{
				if (games[j].isInstalled())
				{
					// Cancellation is checked only between sub games here and between archives in
					// scanForMaps. An archive that is already open is read to the end first.
					if (this.haltScan)
					{
						this.addMsg("Scan cancelled - maps record file(s) may be incomplete/ unusable", error);
						Thread.Sleep(2500);
						break;
					}
					this.scanForMaps(games[j]);
				}
			}
			
			//finished
			this.hideMsgBox();
			this.readGameRecordFile(baseGame);
			this.Invoke(new MethodInvoker(delegate
			{
				this.gameSelect.Enabled = true;
				this.tip.SetToolTip(this.mapScan,"Scan the currently selected game for maps.\nThis will scan for new or removed maps and re-generate the user record file");
				this.isScanning = false;
				this.haltScan = false;
				this.mapScan.Text = "Scan for maps";
			}));
		}

		/// <summary>
		/// Scans a individual game for maps and writes 
		/// a maps collection file upon completion
		/// </summary>
		/// <param name="g">Paramater should be of type Games.Game</param>
		private void scanForMaps(Games.Game g)
		{
			DirectoryInfo dInfo = new DirectoryInfo(g.getBasepath()
				+ @"\" + g.getMapFolder());
		
			// list files
			FileInfo[] basezips = dInfo.GetFiles("*." + g.getArchiveExtension());

			// holders..
			ZipInputStream s = null;
			ZipEntry entry = null;
			string mapFilename = null;
			string mapName = null;
			// The pattern is "\." followed by the extension at the end of the name, so a folder or
			// a file that only contains ".ext" partway through is not taken for a map.
			Regex testMatch = new Regex("\\." + g.getMapExtension() + "$", 
				RegexOptions.IgnoreCase);

			// note -  we don't use a MapCollection object
			// to store these results because the game has
			// not been scanned yet before calling a number of times
			// - instead we use an arraylist and then convert these results
			// to a strongly typed array as output
			ArrayList al = new ArrayList();

			for(int i=0;i < basezips.Length; i++)
			{		
				// halt check
				if (this.haltScan)
				{
					// Returning here skips appendMapRecords, so records already gathered for this
					// sub game are dropped.
					return;
				}
				this.addMsg("Scanning file " + basezips[i].FullName, normall);
				try
				{
					s = new ZipInputStream(File.OpenRead(
						g.getBasepath() + @"\" +
						g.getMapFolder() + @"\" 
						+ basezips[i].Name));

					while ((entry = s.GetNextEntry()) != null)
					{
						// Entry names are lowercased before matching and cutting, so the stored
						// map names are always lower case. Example: "Maps/DM1.BSP" with map
						// extension "bsp" becomes "maps/dm1.bsp", nameStart is 5 and nameLength is
						// 3, giving "dm1".
						mapFilename = entry.Name.ToLower();
						//if map file
						if (testMatch.IsMatch(mapFilename))
						{
							// extract name and strip excess path
							int nameStart = mapFilename.LastIndexOf("/") + 1;
							// The length runs from the character after the last "/" up to the last
							// ".ext". With no "/" in the entry name, LastIndexOf returns -1, so
							// the cut starts at 0.
							int nameLength = mapFilename.LastIndexOf("."
								+ g.getMapExtension()) - (mapFilename.LastIndexOf("/") + 1);
							mapName = mapFilename.Substring(nameStart,nameLength);

							// add record to collection
							string[] mapRecord = new string[]
							{
								mapName,
								basezips[i].Name
							};
							al.Add(mapRecord);
						}
					}
				}
				catch (Exception e)
				{
					Functions.logError(e);
				}
				finally
				{
					// close filestream before
					// attempting to save to disk - we'll end up
					// a sharing violation if we don't
					if (s != null)
						s.Close();
				}
				
			}
			if (!Functions.appendMapRecords(g.getMapsCollectionFileName(), (string[][])
				al.ToArray(typeof(string[]))))
			{
				this.addMsg("Problem writing to " + g.getMapsCollectionFileName() 
					+ ", please check the error log for details", error);
			}
		}

		private void gameSelect_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.gameSelect.SelectedIndex > -1)
				this.readDelegate.BeginInvoke(installedBaseGames[this.gameSelect.SelectedIndex],null,null);
		}
		#endregion

		#region Map Handling
		/// <summary>
		/// Method for static maps collection file object method
		/// </summary>
		/// <param name="baseGame">base game object</param>
		private void readGameRecordFile(Games.Game baseGame)
		{
			this.addMsg("Reading " + baseGame.getMapsCollectionFileName() + ", Please wait...", normall);
			Thread.Sleep(400);
			try
			{
				this.maps = new MapCollection(Functions.readMapRecords(baseGame.getMapsCollectionFileName()));
				this.hideMsgBox();

				// The binding is sent to the UI thread because DataSource can only be set there.
				// BeginInvoke doesn't wait for it to finish.
				this.BeginInvoke(this.callDataBind);
			}
			catch (Exception e)
			{
				this.addMsg("Problem reading " 
					+ baseGame.getMapsCollectionFileName() +
					", please check the error log for details", error);
				Thread.Sleep(2500);
				this.hideMsgBox();
				Functions.logError(e);
			}
		}

		private void mapScan_Click(object sender, System.EventArgs e)
		{
			// A second click while a scan runs only raises the halt flag. The scanning thread
			// clears it once it stops.
			if (this.isScanning)
			{
				// cancel thread
				this.haltScan = true;
				return;
			}
			if (this.gameSelect.SelectedIndex > -1)
			{
			this.scanDelegate.BeginInvoke(this.installedBaseGames[this.gameSelect.SelectedIndex],null,null);
			}
			else
			{
				this.addMsg("Please select a game to scan!", error);
				Thread.Sleep(2000);
				this.hideMsgBox();
			}
		}
		#endregion

		#region messaging methods
		private void initMsging()
		{
			// label init
			this.l = new Label();
			this.l.Height = 46;
			this.l.Width = 290;
			this.l.BorderStyle = BorderStyle.FixedSingle;
			this.l.TextAlign = ContentAlignment.MiddleCenter;
			this.l.BackColor = Color.LightYellow;

			// dynamicall locate relative to parent
			// form and message width
			Point loc = new Point(
				this.Width / 2 - this.l.Width /2,
				this.Height / 2 - this.l.Height /2 - 15);
			this.l.Location = loc;

			// add label to the form..
			this.Controls.Add(this.l);
		}

		// cross thread label invokers
		// because this won't block whilst
		// the backgraound thread is executing
		private void addMsg(string msg, Color type)
		{
			// Called from pool threads, this moves to the UI thread. Invoke waits, so a
			// Thread.Sleep after it keeps the message on screen that long.
			if(this.l.InvokeRequired)
			{
				this.Invoke(this.addMsgCallback, new Object[]{msg,type});
			}
			else
			{
				this.displayMessage(msg,type);
			}
		}

		private void displayMessage(string msg, Color foreColor)
		{
			this.l.Text = msg;
			this.l.ForeColor = foreColor;
			this.l.Show();
			this.l.Update();
			this.l.BringToFront();
		}

		private void hideMsgBox()
		{
			if(this.l.InvokeRequired)
			{
				this.Invoke(this.callHideMsg);
			}
			else
			{
				this.hideMsg();
			}
		}

		private void hideMsg()
		{
			this.l.Hide();
		}
		#endregion

		#region controller coordinators
		private void dataBind()
		{
			this.mapGrid.DataSource = this.maps;

			this.mapGrid.CaptionText = "Maps Installed : " + this.gameSelect.SelectedItem;
		}

		private void addBrowser(object item)
		{
			this.browsers.Items.Add(item);
		}

		private void addGame(object item)
		{
			this.gameSelect.Items.Add(item);
		}

		private void enableControls()
		{
			this.gameSelect.Enabled = true;
			this.browsers.Enabled = true;
			// Selecting index 0 raises browsersChanged, which fills the games list for the first
			// browser. There is always at least one browser at this point, because checkBrowsers
			// returns early on an empty list.
			this.browsers.SelectedIndex = 0;
		}
		#endregion
	}
} // class file


/// <summary>
/// interface closing
/// </summary>
namespace GBConfig
{
	/// <summary>
	/// Archive & Map collection methods
	/// </summary>
	public class MapCollection : CollectionBase
	{
		// constructor
		public MapCollection(string[][] mapInput)
		{
			// Each record must hold at least two items: the map name, then the archive file name.
			for(int i=0; i < mapInput.Length;i++)
			{
				this.List.Add(new Map(mapInput[i][0], mapInput[i][1]));
			}
		}

		public Map this[int index]
		{
			get
			{
				return (Map)this.List[index];
			}
			set
			{
				this.List[index]=value;
			}
		}
	}

	public class Map
	{
		private string name;
		private string filename;

		public Map(string name, string filename)
		{
			this.name = name;
			this.filename = filename;
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public string Filename
		{
			get
			{
				return this.filename;
			}
			set
			{
				this.filename = value;
			}
		}
	}
} // class Files closing
