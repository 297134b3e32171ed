using System;
using TALLELIX.Data.DictionarySystem;

namespace TALLELIX.UtilitySystem.AppInfoStats
{
    /// <summary>
    /// The stats script's JSON reply; each series is keyed by the event's Unix time in milliseconds,
    /// as text.
    /// </summary>
    [Serializable]
    public class S_AppStatsResponse
    {
        public string status;
        public string message;

        public int id;
        public string clientProject;

        public S_Dictionary<string, float> playTimes;
        public S_Dictionary<string, string> playerLogins;
        public S_Dictionary<string, string> gamesPlayed;
        public S_Dictionary<string, string> renderClicks;

        public int playersTotal;
        public int totalGames;
        public int renderClicksTotal;

        public float averageTime;

        public S_Dictionary<string, S_CustomActionSeriesResponse> customActions;
    }
}
