using System;
using System.Text;
using StaticFunctions;
using System.Text.RegularExpressions;
using System.Collections;

namespace Games
{
    /// <summary>
    /// Shared parsing for the Medal of Honor titles. The subclasses mostly change registry
    /// locations, keys, the map folder and the exe. currentMap is set by parseQueryResult and read
    /// by getRequiredMaps, so call them in that order.
    /// </summary>
    public class MOH : Game
    {
       
        public MOH()
            : base()
        {
            
        }
       
        private const string mapFolder = "main";
        bool currentMapInstalled = false;
        //For seeing what mod map maps are required
        private const string mapRecordFile = "Map Records\\MOHusermaps.xml";
        //For downloading the above mod maps
        private const string downloadableMapsFileName = "MOHservermaps.xml"; 

        private const string archiveExtension = "pk3";
        private const string mapExtension = "bsp";
        
        private const string gameName = "Medal of Honor series";
        
        private const string regPath = "software\\2015\\MOHAA";
        private const string regKey = "basepath";
        
        private const string secondaryRegPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\MOHAA.exe";
        private const string secondaryRegKey = "path";
        
        private string currentMap;
        /// <summary>
        /// Filled by parseParamaters and read by the subclass launchGame methods, so
        /// parseParamaters must run first.
        /// </summary>
        protected string[] launchParamaters;

        //Basic structure that all recent Medal of Honor games follow. FFFFFFFF header before the query string and a newline behind it
        public override byte[] getQueryString()
        {
            //The initial bytes are xxxxx as placeholders that are overwritten with the header below
            ASCIIEncoding encoding = new ASCIIEncoding();
            // 18 bytes in all. After the writes below the result is FF FF FF FF 02, then "
            // getstatus ", then 0A 00. Only the first five and the last two bytes are replaced.
            byte[] queryMessage = encoding.GetBytes("xxxxx getstatus xx");
            for (int count = 0; count < 4; count++)
            {
                queryMessage[count] = 0xFF;
            }

            queryMessage[4] = 0x02;
            queryMessage[queryMessage.Length-2] = 0x0A;
            queryMessage[queryMessage.Length-1] = 0x00;
            return queryMessage;
        }

        //Parsing the query responce from the server to find out the map names
        public override string[] parseQueryResult(string queryResult)
        {
            // Only folder-prefixed entries such as "dm/name" match. Bare names with no slash are
            // dropped from the result.
            const string regexString = "[a-zA-Z0-9]+[/]+[a-zA-Z0-9_\\-]+";
            ArrayList maps = new ArrayList();
            string test = "";
            string mapList = "";
            //Doing a lot of string manupulation to get the list of maps isolated
            if (queryResult.IndexOf("sv_maplist") > 0)
            {
                // The 11 skips the text "sv_maplist\". Keeping the closing backslash separates
                // this list from anything appended later, because the regex stops at a backslash.
                test = queryResult.Substring(queryResult.IndexOf("sv_maplist\\") + 11);
                test = test.Substring(0,test.IndexOf("\\") + 1);
                // The leading space means a real match is never at index 0, so the "<= 0" test
                // below only means "not found".
                mapList = " "+test.ToLower();
            }
            else
            {
                // The 9 is the length of "mapfiles\".
                test = queryResult.Substring(queryResult.IndexOf("mapfiles\\") + 9);
                test = test.Substring(0,test.IndexOf("\\") + 1);
                mapList = " " + test.ToLower();
            }
                
            // The 8 skips "mapname\". At this point currentMap still holds the prefixed,
            // original-case value, such as "obj/obj_team2".
            currentMap = queryResult.Substring(queryResult.IndexOf("mapname\\") + 8);
            currentMap = currentMap.Substring(0, currentMap.IndexOf("\\"));
            //Bug fix, sometimes gamespy doesn't list the current levels gametype.
            if (mapList.IndexOf(currentMap.ToLower()) <= 0)
                mapList += " "+currentMap;
            // Keeps the text after the first slash and lowercases it. "obj/obj_team2" becomes
            // "obj_team2". With no slash, the whole string is kept.
            currentMap = currentMap.Substring(currentMap.IndexOf("/")+1, currentMap.Length - (currentMap.IndexOf("/")+1)).ToLower();
            
            //Attempting to support MOH:AA total conversions.
            if (queryResult.IndexOf("modfiles") != -1)
            {
                test = queryResult.Substring(queryResult.IndexOf("modfiles\\") + 9);
                test = test.Substring(0, test.IndexOf("\\") + 1);
                mapList += " " + test.ToLower();
                
            }
            
            Regex exp = new Regex(regexString, RegexOptions.IgnoreCase);
            Match match = exp.Match(mapList);
            while (match.Success)
            {
                // Drops the folder prefix so the names compare directly with the user's map
                // records.
                maps.Add(match.Value.Substring(match.Value.IndexOf("/")+1, match.Value.Length - (match.Value.IndexOf("/")+1)).ToLower());
                match = match.NextMatch();
            }            

            return (string[])maps.ToArray(typeof(string));
        }

        //Simple enough, uses ArrayList.RemoveAt to remove those that the user already has from those the server has. Then returns the remainder as an array.
        public override string[] getRequiredMaps(string[][] userMaps, string[] serverMaps)
        {
            // A working copy, so entries can be removed while serverMaps is still being iterated.
            ArrayList requiredMaps = new ArrayList(serverMaps);
            this.currentMapInstalled = false;
            
            for (int i=0;i<serverMaps.Length;i++)
            {
                for (int j = 0; j < userMaps.Length; j++)
                {
                    // The comparison ignores case. The removal below looks up serverMaps[i]
                    // itself, so it always finds the entry.
                    if (serverMaps[i].ToLower().Equals(userMaps[j][0].ToLower()))
                    {                        
                        requiredMaps.RemoveAt(requiredMaps.IndexOf(serverMaps[i]));                        
                        
                        // currentMap is already lowercase after parseQueryResult, and is null if
                        // that method has not run.
                        if (currentMap.Equals(userMaps[j][0].ToLower()))
                            //More of a hack than a fix but seems to be working
                            this.currentMapInstalled = true;
                        // One matching user record is enough, and stopping here keeps the same
                        // server map from being removed twice.
                        break;                            
                    }
                }
            }
            return (string[])requiredMaps.ToArray(typeof(string));
        }

        //Accessing the file to reference the maps a user has.
        public override string getMapsCollectionFileName()
        {
            return mapRecordFile;
        }

        //Simple regex to find the server to download additional mod maps from. A default server is used if the server doesn't specify an alternative source.
        public override string getDownloadServer(string queryResult)
        {
            string downloadServer = null;
            // In the regex, the doubled backslash matches the single backslash between the key
            // name and its value. The match ends at the first character outside the class, such as
            // the next backslash.
            string regHack = "mapserver\\\\http://[(a-zA-Z+0-9+_+/+.)]+";
            Regex dl = new Regex(regHack, RegexOptions.IgnoreCase);
            Match m = dl.Match(queryResult);

            if (m.Success)
            {
                // 10 is the length of "mapserver\".
                downloadServer = m.Value.Substring(10);//chops off the mapserver\\ at the start
            }
            else
            {
                downloadServer = "http://levels.example";//Default download server for MOH
            }
            return downloadServer;
        }
        
        /// <summary>
        /// Does nothing here. Each title overrides it with its own exe.
        /// </summary>
        public override void launchGame()
        {
            
        }

        //Strips the game selection words from the paramaters and finds the host address and port
        public override string[] parseParamaters(string[] paramaters)
        {
            // Sized for exactly two game-selection words among the parameters, such as "MOH" and
            // "AA". Any other count leaves the array the wrong size.
            this.launchParamaters = new string[paramaters.Length - 2];
            string[] host = new string[2];
            string regExPattern = "[0-9]+.[0-9]+.[0-9]+.[0-9]+:[0-9]+";
            int offset = 0;

            Regex rg = new Regex(regExPattern, RegexOptions.IgnoreCase);
            for (int count = 0; count < paramaters.Length; count++)
            {
                // Every non-selection parameter is copied, including the host address, so it is
                // also passed to the game.
                if (paramaters[count].Equals("MOH") || paramaters[count].Equals("AA") || paramaters[count].Equals("SH") || paramaters[count].Equals("BT"))
                {
                    offset++;
                }
                else
                    this.launchParamaters[count - offset] = paramaters[count];


                Match m = rg.Match(paramaters[count]);
                if (m.Success)
                {
                    host[0] = m.Value.Substring(0, m.Value.IndexOf(":"));
                    host[1] = m.Value.Substring(m.Value.IndexOf(":") + 1, m.Value.Length - m.Value.IndexOf(":") - 1);
                }
            }
            return host;
        }

        //Returns the currently played map
        public override string getCurrentMap()
        {
            return this.currentMap;
        }
        //Indicates whether the currently played map has been installed.
        public override bool hasCurrentMap()
        {
            return this.currentMapInstalled;
        }

        //File listing the maps that are available for download from the download server.
        public override string getDownloadableMapsFileName()
        {
            return downloadableMapsFileName;
        }

        /// <summary>
        /// getBasepath is virtual, so each subclass reports installation through its own registry
        /// lookup.
        /// </summary>
        public override bool isInstalled()
        {
            //No MOH:AA or MOH:SH or MOH:BT
            if (this.getBasepath() != null)
                return true;
            else
                return false;
        }
        //Name of the exe. Not used but implemented anyway
        public override string getExeName()
        {
            // Callers must handle null from this and from the key getters below on the base class.
            return null;
        }
        //Base method inherited by the MOH:XX games that extend this class.
        public override string getGameName()
        {
            return gameName;
        }
        //As before but for getting the keyword for finding the server in the masterserver.
        public override string getAseKey(bool regexReadyFormat)
        {
            return null;
        }
        public override string getXfireKey(bool regexReadyFormat)
        {
            return null;
        }
        public override string getGamespyKey(bool regexReadyFormat)
        {
            return null;
        }
        public override string getMDparams()
        {
            return null;
        }

        public override string getRegKeyLocation()
        {
            return null;
        }

        public override string getArchiveExtension()
        {
            return archiveExtension;
        }
        public override string getMapExtension()
        {
            return mapExtension;
        }

        //Basepath in the registry.
        public override string getBasepath()
        {
            // A null result is taken as "not found", and the App Paths entry under the local
            // machine is tried next.
            string basepath = Functions.readRegKey(regKey,regPath,"user");
            //We need to check a different regkey if the current user part fails
            if (basepath == null)
            {
                basepath = Functions.readRegKey(secondaryRegKey, secondaryRegPath, "local");
            }
            return basepath;
        }

        //The folder that all maps appear in.
        public override string getMapFolder()
        {
            return mapFolder;
        }

        /// <summary>
        /// Shared instances. Any parse state they hold is kept between callers of getSubGames.
        /// </summary>
        private static Game[] subGames = new Game[] { new MOHAA(), new MOHSH(), new MOHBT() };
        public override Game[] getSubGames()
        {
            return subGames;
        }
    }
}
