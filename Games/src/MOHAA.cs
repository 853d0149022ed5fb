/*
 * Fills in the launch, install-path and server-list details for the AA sub-game, inheriting query
 * building, reply parsing and map comparison from MOH. Its registry lookup matches MOH's: it tries
 * a "user" basepath value first and a "local" App Paths entry second. launchGame relies on
 * launchParamaters, which only MOH.parseParamaters sets, so that call must come first.
 */
using StaticFunctions;
using System.Diagnostics;

namespace Games
{
    public class MOHAA : MOH
    {
        private const string gameName = "Medal of Honor: Allied Assualt";
        private const string mapFolder = "main";
        
        /// <summary>
        /// The regex forms escape the square brackets so they match literally instead of opening a
        /// character class; the plain forms below hold the same text unescaped.
        /// </summary>
        private const string aseKeyRegexReady = @"\[Medal Of Honor\]";
        private const string xfireKeyRegexReady = @"\[4114\]";
        private const string gamespyKeyRegexReady = @"\[mohaa\]";
        
        private const string gamespyKey = "[mohaa]";
        private const string aseKey = "[Medal Of Honor]";
        private const string xfireKey = "[4114]";
        
        private const string exeName = "MOHAA.exe";
        
        private const string regPath = "software\\2015\\MOHAA";
        private const string regKeyLocation = @"HKEY_CURRENT_USER\software\2015\MOHAA\basepath";
        private const string regKey = "basepath";

        private const string secondaryRegPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\MOHAA.exe";
        private const string secondaryRegKey = "path";

        /// <summary>
        /// Matches the two words SelectGame.selectGame looks for and that MOH.parseParamaters drops
        /// from the launch arguments.
        /// </summary>
        private const string mdParams = "MOH AA";

        public MOHAA()
            : base()
        {

        }
        //Takes the MOH:AA registry key and executes the exe with paramaters in the basepath
        public override void launchGame() 
        {
            Process gameProcess = new Process();
            gameProcess.StartInfo.FileName = this.getBasepath() + @"\MOHAA.exe";
            gameProcess.StartInfo.WorkingDirectory = this.getBasepath();
                       
            // Arguments starts empty and each parameter is appended after a space, so parameters a
            // and b give " a b".
            for(int i = 0;i<this.launchParamaters.Length;i++)
            {
                gameProcess.StartInfo.Arguments += " " + launchParamaters[i];
            }
            gameProcess.Start();
        }

        //As before, but this version can return local/user basepaths
        public override string getBasepath()
        {
            // Falls back to the "local" App Paths entry only when the "user" basepath read yields
            // null; the inherited isInstalled treats a null result as not installed.
            string basepath = Functions.readRegKey(regKey, regPath, "user");
            if (basepath == null)
            {
                basepath = Functions.readRegKey(secondaryRegKey, secondaryRegPath, "local");
            }
            return basepath;
        }

        public override string getExeName()
        {
            return exeName;
        }
        //As used by the base class to produced generic responses
        public override string getGameName()
        {
            return gameName;
        }

        //All return keys specific to MOH:AA
        public override string getAseKey(bool regexReadyFormat)
        {
            // A true regexReadyFormat picks the escaped form for pattern matching, while false
            // gives the literal key.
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
        public override string getMapFolder()
        {
            return mapFolder;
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
