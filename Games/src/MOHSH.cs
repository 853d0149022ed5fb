/*
 * Gives the SH sub-game its own executable, its map folder "mainta", its registry location and its
 * server-list keys. MOH supplies the query, reply parsing and required-map logic. Installation is
 * detected from one "local" registry value. Launching runs the executable from that folder with
 * the arguments that MOH.parseParamaters kept.
 */
using StaticFunctions;
using System.Diagnostics;

namespace Games
{
    public class MOHSH : MOH
    {
        private const string gameName = "Medal of Honor: Spearhead";
        private const string mapFolder = "mainta";

        /// <summary>
        /// Each key comes in an escaped form for regex matching and a literal form; the escapes
        /// keep the brackets from forming a character class.
        /// </summary>
        private const string aseKeyRegexReady = @"\[Medal Of Honor Spearhead\]";
        private const string xfireKeyRegexReady = @"\[4152\]";
        private const string aseKey = "[Medal Of Honor Spearhead]";
        private const string gamespyKeyRegexReady = @"\[mohaas\]";


        private const string gamespyKey = "[mohaas]";        
        private const string xfireKey = "[4152]";

        private const string exeName = "moh_spearhead.EXE";

        private const string regPath = @"Software\EA Games\Medal of Honor Allied Assault Spearhead\2.0";
        private const string regKeyLocation = @"HKEY_LOCAL_MACHINE\Software\EA Games\Medal of Honor Allied Assault Spearhead\2.0\path";
        private const string regKey = "path";

        /// <summary>
        /// Words that SelectGame.selectGame turns into this class and that MOH.parseParamaters
        /// removes before launch.
        /// </summary>
        private const string mdParams = "MOH SH";

        public MOHSH()
            : base()
        {
        
        }
        //Takes the registry key for mohaaSH and then launches the game with paramaters
        public override void launchGame()
        {
            Process gameProcess = new Process();
            gameProcess.StartInfo.FileName = this.getBasepath() + @"\moh_spearhead.EXE";
            gameProcess.StartInfo.WorkingDirectory = this.getBasepath();

            // launchParamaters must already be set by MOH.parseParamaters; each entry is appended
            // after a space, so entries a and b give " a b".
            for (int i = 0; i < this.launchParamaters.Length; i++)
            {
                gameProcess.StartInfo.Arguments += " " + this.launchParamaters[i];
            }
            gameProcess.Start();
        }
       
        public override string getBasepath()
        {
            // A null result here makes the inherited isInstalled return false.
            return Functions.readRegKey(regKey, regPath, "local");
        }

        public override string getExeName()
        {
            return exeName;
        }

        public override string getGameName()
        {
            return gameName;
        }
        public override string getAseKey(bool regexReadyFormat)
        {
            if (regexReadyFormat)
            {
                return aseKeyRegexReady;
            }
            return aseKey;
        }
        public override string getGamespyKey(bool regexReadyFormat)
        {
            if (regexReadyFormat)
            {
                return gamespyKeyRegexReady;
            }
            return gamespyKey;
        }
        /// <summary>
        /// Overrides MOH's "main" so the SH maps are looked for in "mainta".
        /// </summary>
        public override string getMapFolder()
        {
            return mapFolder;
        }

        public override string getXfireKey(bool regexReadyFormat)
        {
            if (regexReadyFormat)
            {
                return xfireKeyRegexReady;
            }
            return xfireKey;
        }
        
        public override string getMDparams()
        {
            return mdParams;
        }

        public override string getRegKeyLocation()
        {
            return regKeyLocation;
        }

    }
}
