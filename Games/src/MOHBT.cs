/*
 * Supplies the launch, install-path and server-list details for the BT sub-game on top of MOH,
 * which still handles querying, reply parsing and map comparison. Its maps live in "maintt" rather
 * than MOH's "main". It reads a single "local" registry value with no fallback. As with the other
 * sub-games, launchGame needs MOH.parseParamaters to have filled launchParamaters first.
 */
using System.Diagnostics;
using StaticFunctions;

namespace Games
{
    public class MOHBT : MOH
    {
        
        private const string gameName = "Medal of Honor: Breakthrough";
        private const string mapFolder = "maintt";

        /// <summary>
        /// Escaped forms for regex use; without the backslashes the square brackets would start a
        /// character class.
        /// </summary>
        private const string aseKeyRegexReady = @"\[Medal Of Honor Breakthrough\]";
        private const string xfireKeyRegexReady = @"\[4150\]";
        private const string gamespyKeyRegexReady = @"\[mohaab\]";

        private const string gamespyKey = "[mohaab]";
        private const string aseKey = "[Medal Of Honor Breakthrough]";        
        private const string xfireKey = "[4150]";
        
        private const string exeName = "moh_breakthrough.EXE";
        
        private const string regPath = @"Software\EA Games\Medal of Honor Allied Assault Breakthrough\2.0";
        /// <summary>
        /// Full path of the value that getBasepath reads, returned unchanged by getRegKeyLocation.
        /// </summary>
        private const string regKeyLocation = @"HKEY_LOCAL_MACHINE\Software\EA Games\Medal of Honor Allied Assault Breakthrough\2.0\path";
        private const string regKey = "path";

        /// <summary>
        /// The same two words that SelectGame.selectGame maps to this class and that
        /// MOH.parseParamaters strips.
        /// </summary>
        private const string mdParams = "MOH BT";

        public MOHBT()
            : base()
        {
        
        }
        //Takes the registry key for mohaaBT and then launches the game with paramaters
        public override void launchGame()
        {
            Process gameProcess = new Process();
            // getBasepath is called twice, once for the exe path and once for the working
            // directory, and each call reads the same registry value.
            gameProcess.StartInfo.FileName = this.getBasepath() + @"\moh_breakthrough.EXE";
            gameProcess.StartInfo.WorkingDirectory = this.getBasepath();

            for (int i = 0; i < this.launchParamaters.Length; i++)
            {
                gameProcess.StartInfo.Arguments += " " + this.launchParamaters[i];
            }
            gameProcess.Start();
        }
        
        public override string getBasepath()
        {
            // There is no fallback key: when this read yields null, the inherited isInstalled
            // reports the game missing and SelectGame.getGameObjects leaves it out.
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

        public override string getMapFolder()
        {
            return mapFolder;
        }
        
        public override string getAseKey(bool regexReadyFormat)
        {
            if (regexReadyFormat)
            {
                return aseKeyRegexReady;
            }
            return aseKey;
        }
        public override string getXfireKey(bool regexReadyFormat)
        {
            if (regexReadyFormat)
            {
                return xfireKeyRegexReady;
            }
            return xfireKey;
        }
        public override string getGamespyKey(bool regexReadyFormat)
        {
            if (regexReadyFormat)
            {
                return gamespyKeyRegexReady;
            }
            return gamespyKey;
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
