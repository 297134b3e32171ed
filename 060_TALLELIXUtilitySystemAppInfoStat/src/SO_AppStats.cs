using UnityEngine;

namespace TALLELIX.UtilitySystem.AppInfoStats
{
    /// <summary>
    /// Asset holding the last stats Mn_AppStatsDownloader received; each download replaces data whole.
    /// </summary>
    [CreateAssetMenu(fileName = "SO_AppStats", menuName = "TALLELIX/App Stats/App Stats")]
    public class SO_AppStats : ScriptableObject
    {
        public S_AppStats data;
    }
}
