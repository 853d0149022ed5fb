/*
 * Abstract contract each supported game implements. It covers building a server query packet,
 * parsing the reply into map names, and listing the maps the user lacks. It also covers finding
 * the install through the registry, launching the executable, and returning server-list keys,
 * plain or regex-escaped.
 */
namespace Games
{
    public abstract class Game
    {
        public abstract byte[] getQueryString();
        public abstract string[] parseQueryResult(string queryResult);
        public abstract string getMapsCollectionFileName();
        public abstract string getDownloadableMapsFileName();
        /// <summary>
        /// In MOH each userMaps row is matched by its first element only, case-insensitively, and
        /// the server names left unmatched are returned.
        /// </summary>
        public abstract string[] getRequiredMaps(string[][] userMaps, string[] serverMaps);
        public abstract string getDownloadServer(string queryResult);
        public abstract string getBasepath();
        public abstract void launchGame();
        public abstract string getMapFolder();
        public abstract string[] parseParamaters(string[] paramaters);
        public abstract string getCurrentMap();
        public abstract bool hasCurrentMap();
        public abstract string getExeName();
        public abstract bool isInstalled();
        public abstract string getGameName();
        public abstract string getAseKey(bool regexReadyFormat);
        public abstract string getXfireKey(bool regexReadyFormat);
        public abstract string getGamespyKey(bool regexReadyFormat);
        public abstract string getMDparams();
        public abstract string getRegKeyLocation();
        public abstract string getArchiveExtension();
        public abstract string getMapExtension();
        public abstract Game[] getSubGames();
    }
}
