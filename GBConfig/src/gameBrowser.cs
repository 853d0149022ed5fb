using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;

namespace GBConfig
{
	/// <summary>
	/// Abstract class for implementation on browsers (ASE, X-fire, Gamespy, etc.)
	/// </summary>
	public abstract class Browser
	{
		/// <summary>
		/// These instances are shared by every call, and getInstalledBrowsers sets their parameters
		/// in place, so each call hands back the same objects.
		/// </summary>
		public static Browser[] browsers = {new ASE(),
										   new XFire(),
										   new GamespyArcade() };

		/// <summary>
		/// Returns all the installed browsers on the system as Browser instances.
		/// </summary>
		/// <param name="basicParamaters">Parameters like the exe. name and path, full path, and registry sub path.</param>
		/// <returns>Array of Browser instances.</returns>
		public static Browser[] getInstalledBrowsers(string[] basicParamaters)
		{
			ArrayList tempBrowsers = new ArrayList();
			
			for (int i = 0; i < browsers.Length; i++)
			{
				if (browsers[i].isInstalled())
				{
					// Parameters are read by index: [0] is the launcher exe name, [1] is used by
					// XFire as its LauncherDirKey, and [2] is the launcher directory. Each browser
					// picks the ones it needs.
					browsers[i].setBasicParams(basicParamaters);
					tempBrowsers.Add(browsers[i]);
				}
			}
			// The result is empty, never null, when no browser is found.
			return (Browser[])tempBrowsers.ToArray(typeof(Browser));
		}

		/// <summary>
		/// Sets certain paramaters.
		/// </summary>
		public abstract void setBasicParams(string[] paramaters);

		/// <summary>
		/// Enable the specified game for this browser instance.
		/// </summary>
		public abstract void enableGame(Games.Game g);

		/// <summary>
		/// Disable the specified game for this browser instance.
		/// </summary>
		public abstract void disableGame(Games.Game g);

		/// <summary>
		/// Checks whether the game is enabled for the current browser instance.
		/// </summary>
		public abstract bool isGameEnabled(Games.Game g);

		/// <summary>
		/// Checks whether the Browser is installed or not.
		/// </summary>
		public abstract bool isInstalled();

		/// <summary>
		/// Returns the browser's registry key (if any).
		/// </summary>
		public abstract string getRegKey();

		/// <summary>
		/// Read the configuration file(s).
		/// </summary>
		/// <returns>True for success, false for failure (inability to read etc.)</returns>
		public abstract bool readCfgFile();

		/// <summary>
		/// Write the configuration file(s).
		/// </summary>
		/// <returns>True for success, false for failure (inability to write etc.)</returns>
		public abstract bool writeCfgFile();

		/// <summary>
		/// Returns the name of the browser (as a string).
		/// </summary>
		/// <returns>Name of browser (e.g X-Fire, All-Seeing Eye).</returns>
		public abstract string getBrowserName();
	}

	/// <summary>
	/// Makes changes to the "All-Seeing Eye" browser configuration files
	/// </summary>
	public class ASE : Browser
	{
		private const string regPath = @"Software\UDP Soft\The All-Seeing Eye\Settings";
		private const string regKey = "CurrentProfile";
		private const string browserName = "The All-Seeing Eye";
		/// <summary>
		/// The match covers the section key plus the next two non-empty lines, e.g.
		/// "[Key]\r\nCmdLine=...\r\nInstalled=0". Any other line order puts fields outside the
		/// block.
		/// </summary>
		private const string mainRegexPattern = @"([\r\n]+[\S ]+){2}";

		private string cfgContents;
		private Regex r;
		private Match m;
		private string mdExePath;

		#region Implemented Functions
		public ASE() {}

		public override void setBasicParams(string[] paramaters)
		{ mdExePath = paramaters[2] + "\\" + paramaters[0]; }

		public override void enableGame(Games.Game g)
		{
			string regexTemp;

			// Test to see if the game entry exists
			r = new Regex(g.getAseKey(true) + mainRegexPattern, RegexOptions.IgnoreCase);
			m = r.Match(cfgContents);
			if (m.Success)
			{
				regexTemp = m.Value;
				// if it does, modify it
				r = new Regex("CmdLine=[\\S ]+", RegexOptions.IgnoreCase); // Replacing cmd line
				// The result nests the quoted exe path inside an outer quoted value, e.g.
				// CmdLine=""C:\Dir\launcher.exe" params".
				regexTemp = r.Replace(regexTemp, "CmdLine=\"\"" + mdExePath + "\" " + g.getMDparams() + "\"");
				r = new Regex("Installed=0", RegexOptions.IgnoreCase); // Setting installed true
				regexTemp = r.Replace(regexTemp, "Installed=1");
				// The edited block is swapped back by matching the key pattern again.
				// Regex.Replace replaces every match, so duplicate sections all receive this
				// block.
				r = new Regex(g.getAseKey(true) + mainRegexPattern, RegexOptions.IgnoreCase);
				cfgContents = r.Replace(cfgContents, regexTemp);
			}
			else
			{
				// otherwise add it
				regexTemp = "\r\n" + g.getAseKey(false) + "\r\n"; // Adding key
				regexTemp += "CmdLine=\"\"" + mdExePath + "\" " + g.getMDparams() + "\"\r\n"; // Adding command line
				regexTemp += "Installed=1"; // Setting install to true	
				cfgContents += regexTemp;
			}
		}

		public override void disableGame(Games.Game g)
		{
			// Disable the game by changing the paramater line to point to the original .exe location
			r = new Regex(g.getAseKey(true) + mainRegexPattern, RegexOptions.IgnoreCase);
			m = r.Match(cfgContents);

			// When there is no match, Value is empty and the replace below inserts an empty string
			// wherever the pattern matches. Because it did not match, nothing changes.
			string regexTemp = m.Value;
			r = new Regex("CmdLine=[\\S ]+", RegexOptions.IgnoreCase);
			regexTemp = r.Replace(regexTemp, "CmdLine=\"\"" + g.getBasepath() + "\\" + g.getExeName() + "\"\"");
			r = new Regex(g.getAseKey(true) + mainRegexPattern, RegexOptions.IgnoreCase);
			cfgContents = r.Replace(cfgContents, regexTemp);
		}

		public override bool isGameEnabled(Games.Game g)
		{
			r = new Regex(g.getAseKey(true) + mainRegexPattern, RegexOptions.IgnoreCase);
			m = r.Match(cfgContents);
			// Enabled means the launcher path appears anywhere in the matched block, compared
			// case-insensitively.
			if (m.Success && m.Value.ToLower().IndexOf(mdExePath.ToLower()) > -1)
			{
				return true;
			}
			return false;
		}

		public override bool isInstalled()
		{
			// Being installed only means the registry value exists. The config file itself is not
			// checked here.
			if (getRegKey() != null)
				return true;
			else
				return false;
		}

		public override string getRegKey()
		{
			return StaticFunctions.Functions.readRegKey(regKey, regPath, "user");
		}

		public override bool readCfgFile()
		{
			cfgContents = StaticFunctions.Functions.readFileContents(getRegKey());
			if (cfgContents != null)
				return true;
			else
				return false;
			
		}

		public override bool writeCfgFile()
		{
			return StaticFunctions.Functions.writeFileContents(getRegKey(), cfgContents);
		}

		public override string getBrowserName()
		{
			return browserName;
		}
		#endregion
	}

	/// <summary>
	/// Makes changes to the "GameSpy" browser configuration files
	/// </summary>
	public class GamespyArcade : Browser
	{
		private const string regPath = @"Software\GameSpy\GameSpy Arcade";
		private const string regKey = "InstDir";
		private const string cfgCmdFilename = "svcdata.cfg";
		private const string cfgServerFilename = "servers.cfg";
		private const string browserName = "Gamespy Arcade";
		private const string cfgFolder = @"\profiles\";
		/// <summary>
		/// Here the block is the key plus only one following line, which is expected to hold
		/// exepath=.
		/// </summary>
		private const string mainRegexPattern = @"([\r\n]+[\S ]+){1}";
		/// <summary>
		/// This matches from the key up to the next '[', so it spans the rest of that section.
		/// </summary>
		private const string secondaryRegexPattern = @"[^\[]*";

		private string cfgCmdContents;
		private string[] cfgServerContents;
		private string[] profiles;
		private Regex r;
		private Match m;
		private string mdExeName;
		private string mdExePath;

		#region Implemented Functions
		public GamespyArcade() {}

		public override void setBasicParams(string[] paramaters)
		{
			mdExeName = paramaters[0];
			mdExePath = paramaters[2];
		}

		public override void enableGame(Games.Game g)
		{
			// Getting data and pointing it to the launcher
			r = new Regex(g.getGamespyKey(true) + mainRegexPattern, RegexOptions.IgnoreCase);
			m = r.Match(cfgCmdContents);
			string temp = m.Value;
			r = new Regex("exepath=[\\S ]+", RegexOptions.IgnoreCase);
			temp = r.Replace(temp, "exepath=" + mdExePath + "\\" + mdExeName);
			r = new Regex(g.getGamespyKey(true) + mainRegexPattern, RegexOptions.IgnoreCase);
			cfgCmdContents = r.Replace(cfgCmdContents, temp);

			for (int i = 0; i < cfgServerContents.Length; i++)
			{
				if (cfgServerContents[i] != null)
				{
					r = new Regex(g.getGamespyKey(true) + secondaryRegexPattern, RegexOptions.IgnoreCase);
					m = r.Match(cfgServerContents[i]);
					temp = m.Value;
					// disableGame leaves extra_cmdline empty, so an empty value must match too.
					r = new Regex("extra_cmdline=[\\S ]*", RegexOptions.IgnoreCase);
					temp = r.Replace(temp, "extra_cmdline=" + g.getMDparams());
					r = new Regex(g.getGamespyKey(true) + secondaryRegexPattern, RegexOptions.IgnoreCase);
					cfgServerContents[i] = r.Replace(cfgServerContents[i], temp);
				}
			}
		}
		
		public override void disableGame(Games.Game g)
		{
			// Getting data and disabling
			r = new Regex(g.getGamespyKey(true) + mainRegexPattern, RegexOptions.IgnoreCase);
			m = r.Match(cfgCmdContents);
			string temp = m.Value;
			r = new Regex("exepath=[\\S ]+", RegexOptions.IgnoreCase);
			// The exepath value is left unquoted, unlike the ASE CmdLine.
			temp = r.Replace(temp, "exepath=" + g.getBasepath() + "\\" + g.getExeName());
			r = new Regex(g.getGamespyKey(true) + mainRegexPattern, RegexOptions.IgnoreCase);
			cfgCmdContents = r.Replace(cfgCmdContents, temp);

			for (int i = 0; i < cfgServerContents.Length; i++)
			{
				if (cfgServerContents[i] != null)
				{
					// Getting data and disabling
					r = new Regex(g.getGamespyKey(true) + secondaryRegexPattern, RegexOptions.IgnoreCase);
					m = r.Match(cfgServerContents[i]);
					temp = m.Value;
					r = new Regex("extra_cmdline=[\\S ]+", RegexOptions.IgnoreCase);
					// Disabling clears extra_cmdline in every profile but leaves the key in place.
					temp = r.Replace(temp, "extra_cmdline=");
					r = new Regex(g.getGamespyKey(true) + secondaryRegexPattern, RegexOptions.IgnoreCase);	
					cfgServerContents[i] = r.Replace(cfgServerContents[i], temp);
				}
			}
		}

		public override bool isGameEnabled(Games.Game g)
		{
			r = new Regex(g.getGamespyKey(true) + mainRegexPattern, RegexOptions.IgnoreCase);
			m = r.Match(cfgCmdContents);
			// Only the exe name is searched for, not the full path, so any exepath containing that
			// name counts as enabled.
			if (m.Success && m.Value.ToLower().IndexOf(mdExeName.ToLower()) > -1)
			{
				return true;
			}
			return false;
		}

		public override bool isInstalled()
		{
			if (getRegKey() != null)
				return true;
			else
				return false;
		}

		public override string getRegKey()
		{
			return StaticFunctions.Functions.readRegKey(regKey, regPath, "user");
		}

		public override bool readCfgFile()
		{
			string tempProfileDirPath = getRegKey() + cfgFolder;

			// Read svcdata.cfg
			cfgCmdContents = StaticFunctions.Functions.readFileContents(tempProfileDirPath + cfgCmdFilename);
			if (cfgCmdContents == null)
				return false;

			// Read servers.cfg
			bool success = false;
			// Each subdirectory of profiles is taken as a profile. cfgServerContents uses the same
			// indexes, with null where a profile has no servers.cfg.
			profiles = Directory.GetDirectories(tempProfileDirPath);
			cfgServerContents = new string[profiles.Length];
			for (int i = 0; i < profiles.Length; i++)
			{
				if (File.Exists(profiles[i] + @"\" + cfgServerFilename))
				{
					cfgServerContents[i] = StaticFunctions.Functions.readFileContents(profiles[i] + @"\" + cfgServerFilename);

					// we need to find out whether at least 1 file managed to pass the binary check
					if (cfgServerContents[i] != null && cfgServerContents[i] != "")
						success = true;
				}
			}

			if (success)
				return true;
			else
				return false;
		}
			

		public override bool writeCfgFile()
		{
			// writing svcdata.cfg
			string tempProfileDirPath = getRegKey() + cfgFolder;
			// svcdata.cfg is written first. If that write fails, no servers.cfg is touched.
			if (!StaticFunctions.Functions.writeFileContents(tempProfileDirPath + cfgCmdFilename, cfgCmdContents))
				return false;

			// A failed profile write does not stop the loop, so the remaining profiles are still
			// written.
			bool failure = false;
			for (int i = 0; i < profiles.Length; i++)
			{
				// The null check skips profiles that had no servers.cfg, so writing never creates
				// new files.
				if (cfgServerContents[i] != null)
				{
					if (!StaticFunctions.Functions.writeFileContents(profiles[i] + @"\" + cfgServerFilename, cfgServerContents[i]))
						failure = true;
				}
			}
			
			// return failure
			if (failure)
				return false;

			
			return true;
		}

		public override string getBrowserName()
		{
			return browserName;
		}
		#endregion
	}

	/// <summary>
	/// Makes changes to the "X-Fire" browser configuration files
	/// </summary>
	public class XFire : Browser
	{
		private const string regPath = @"Software\Microsoft\Windows\CurrentVersion\App Paths\xfire.exe";
		private const string regKey = "";
		private const string browserName = "X-Fire";
		/// <summary>
		/// The X-Fire block is the key plus the next seven non-empty lines, and the three fields
		/// edited below must fall within them.
		/// </summary>
		private const string mainRegexPattern = @"([\r\n]+[\S ]+){7}";

		private string cfgContents;
		private Regex r;
		private Match m;
		private string LauncherDirKey;
		private string mdExeName;

		#region Implemented Functions
		public XFire() {}

		public override void setBasicParams(string[] paramaters) 
		{ 
			mdExeName = paramaters[0];
			// The LauncherDirKey field is filled straight from parameter [1].
			LauncherDirKey = paramaters[1];
		}

		public override void enableGame(Games.Game g)
		{
			// Get the right game and point it to the launcher
			r = new Regex(g.getXfireKey(true) + mainRegexPattern, RegexOptions.IgnoreCase);
			m = r.Match(cfgContents);
			string temp = m.Value;

			r = new Regex("LauncherDirKey=[\\S ]+", RegexOptions.IgnoreCase);
			temp = r.Replace(temp, "LauncherDirKey=" + LauncherDirKey);
			r = new Regex("LauncherExe=[\\S ]+", RegexOptions.IgnoreCase);
			temp = r.Replace(temp, "LauncherExe=" + mdExeName);
			r = new Regex("Launch=[\\S ]+", RegexOptions.IgnoreCase);
			// The enabled Launch line adds the title's words before the other arguments. The
			// disabled line in disableGame is the same without them.
			temp = r.Replace(temp, "Launch=%UA_LAUNCHER_EXE_PATH% " + g.getMDparams() + " +set cl_playintro 0 %UA_LAUNCHER_EXTRA_ARGS% %UA_LAUNCHER_NETWORK_ARGS%");

			r = new Regex(g.getXfireKey(true) + mainRegexPattern, RegexOptions.IgnoreCase);
			cfgContents = r.Replace(cfgContents, temp);
		}

		public override void disableGame(Games.Game g)
		{
			r = new Regex(g.getXfireKey(true) + mainRegexPattern, RegexOptions.IgnoreCase);
			m = r.Match(cfgContents);
			string temp = m.Value;

			r = new Regex("LauncherDirKey=[\\S ]+", RegexOptions.IgnoreCase);
			// Disabling restores the game's own registry location and exe name in place of the
			// launcher's.
			temp = r.Replace(temp, "LauncherDirKey=" + g.getRegKeyLocation());
			r = new Regex("LauncherExe=[\\S ]+", RegexOptions.IgnoreCase);
			temp = r.Replace(temp, "LauncherExe=" + g.getExeName());
			r = new Regex("Launch=[\\S ]+", RegexOptions.IgnoreCase);
			temp = r.Replace(temp, "Launch=%UA_LAUNCHER_EXE_PATH% +set cl_playintro 0 %UA_LAUNCHER_EXTRA_ARGS% %UA_LAUNCHER_NETWORK_ARGS%");

			r = new Regex(g.getXfireKey(true) + mainRegexPattern, RegexOptions.IgnoreCase);
			cfgContents = r.Replace(cfgContents, temp);
		}

		public override bool isGameEnabled(Games.Game g)
		{
			r = new Regex(g.getXfireKey(true) + mainRegexPattern, RegexOptions.IgnoreCase);
			m = r.Match(cfgContents);
			if (m.Success && m.Value.ToLower().IndexOf(mdExeName.ToLower()) > -1)
			{
				return true;
			}
			return false;
		}

		public override bool readCfgFile()
		{
			string temp = getRegKey();
			
			// Get the install directory
			temp = temp.Substring(0, temp.LastIndexOf(@"\") + 1);
			temp += "xfire_games.ini";

			if ((cfgContents = StaticFunctions.Functions.readFileContents(temp)) == null)
				return false;
			return true;
		}

		public override bool writeCfgFile()
		{
			string temp = getRegKey();
			
			// Get the install directory
			temp = temp.Substring(0, temp.LastIndexOf(@"\") + 1);
			temp += "xfire_games.ini";
			
			return StaticFunctions.Functions.writeFileContents(temp, cfgContents);
		}

		public override bool isInstalled()
		{
			if (getRegKey() != null)
				return true;
			else
				return false;
		}

		public override string getRegKey()
		{ return StaticFunctions.Functions.readRegKey(regKey, regPath, "local"); }

		public override string getBrowserName()
		{ return browserName; }
		#endregion
	}
}
