using System;
using TALLELIX.Data.DictionarySystem;
using TALLELIX.UtilitySystems.TimeOnlineSystem;

namespace TALLELIX.UtilitySystem.AppInfoStats
{
    /// <summary>
    /// Stats of one client/project, with every series keyed by the (UTC) time of its event.
    /// </summary>
    [Serializable]
    public struct S_AppStats
    {
        public int id;
        public string clientProject;

        /// <summary>Seconds played per session.</summary>
        public S_Dictionary<S_TimeAPIResponse, float> playTimes;
        /// <summary>Nickname of each event.</summary>
        public S_Dictionary<S_TimeAPIResponse, string> playerLogins;
        public S_Dictionary<S_TimeAPIResponse, string> gamesPlayed;
        public S_Dictionary<S_TimeAPIResponse, string> renderClicks;

        public int playersTotal;
        public int totalGames;
        public int renderClicksTotal;

        public float averageTime;

        /// <summary>Series of each custom action, by action name.</summary>
        public S_Dictionary<string, S_CustomActionSeriesData> customActions;

        /// <summary>
        /// Creates the lists that are still null, so every series can be read at once.
        /// </summary>
        public void Initialize()
        {
            playTimes.Initialize();
            playerLogins.Initialize();
            gamesPlayed.Initialize();
            renderClicks.Initialize();
            customActions.Initialize();
        }
    }
}
