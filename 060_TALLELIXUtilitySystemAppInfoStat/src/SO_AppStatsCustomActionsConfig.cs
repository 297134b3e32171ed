using UnityEngine;

namespace TALLELIX.UtilitySystem.AppInfoStats
{
    /// <summary>
    /// Asset that an editor dropdown of Mn_AppStatsCustomAction reads its action names from; the
    /// component sends its own actionName whatever the asset holds.
    /// </summary>
    [CreateAssetMenu(fileName = "SO_AppStatsCustomActionsConfig", menuName = "TALLELIX/App Stats/Custom Actions Config")]
    public class SO_AppStatsCustomActionsConfig : ScriptableObject
    {
    }
}
