/*
 * Maps command-line words to a game object and lists which sub-games appear installed. selectGame
 * builds a fresh instance, while the list methods filter shared static instances through
 * isInstalled, which reads the registry on each call.
 */
using System.Collections;

namespace Games
{
    public class SelectGame
    {
        static Game[] games = new Game[] { new MOHAA(), new MOHSH(), new MOHBT() };
        static Game[] baseGames = new Game[] { new MOH() };

        /// <summary>
        /// Returns a new instance, chosen by the first "MOH" followed by "AA", "SH" or "BT".
        /// Returns null otherwise, also when "MOH" is the last parameter.
        /// </summary>
        public static Game selectGame(string[] paramaters)
        {
            // Stopping one short keeps paramaters[i+1] in range, and an empty array skips the loop
            // and returns null. For {"MOH","XX","MOH","BT"} the first pair fails and the loop goes
            // on to return MOHBT.
            for (int i = 0; i < paramaters.Length - 1; i++)
            {
                
                switch(paramaters[i])
                {
                    case "MOH":
                        switch(paramaters[i+1])
                        {
                            case "AA":
                                return new MOHAA();
                            case "SH":
                                return new MOHSH();
                            case "BT":
                                return new MOHBT();
                        }
                        // Leaves only the outer switch, so the loop keeps scanning.
                        break;
                }
            }
            return null;
        }


        public static Game[] getGameObjects()
        {
            ArrayList gamesInstalled = new ArrayList();
            for (int i = 0; i < games.Length; i++)
            {
                if (games[i].isInstalled())
                {
                    gamesInstalled.Add(games[i]);
                }
            }
            return (Game[])gamesInstalled.ToArray(typeof(Game));
        }

        public static Game[] getBaseGameObjects()
        {
            ArrayList gamesInstalled = new ArrayList();
            for (int i = 0; i < baseGames.Length; i++)
            {
                // MOH's getBasepath reads the same two registry values as MOHAA's, so this base
                // entry counts as installed exactly when MOHAA does.
                if (baseGames[i].isInstalled())
                {
                    gamesInstalled.Add(baseGames[i]);
                }
            }
            return (Game[])gamesInstalled.ToArray(typeof(Game));
        }
    }
}
