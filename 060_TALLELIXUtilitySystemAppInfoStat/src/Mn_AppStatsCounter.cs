/*
 * Asks the server to increment one named counter for the current app, tagged with a nickname.
 * Increment starts the base Execute. BuildFormData checks the table name, the app identifier and
 * the counter mapping, resolves a nickname, and throws on any failed check. ExecuteOperation then
 * sends the form. The nickname comes from a runtime override first, then an optional provider
 * component, then a serialized fallback, and finally the literal "Player".
 */
using System;
using TALLELIX.Api.PhpConnectionSystem;
using TALLELIX.DesignPattern.Singleton;
using UnityEngine;

namespace TALLELIX.UtilitySystem.AppInfoStats
{
    /// <summary>
    /// CounterToPhpName turns each value into a server-side counter name. A new member needs a case
    /// there, or BuildFormData throws.
    /// </summary>
    public enum E_AppStatCounter
    {
        PlayersTotal = 0,
        TotalGames = 1,
        RenderClicks = 2
    }

    [DisallowMultipleComponent]
    public sealed class Mn_AppStatsCounter : Mn_PhpOperationBase
    {
        [Header("Counter")]
        [SerializeField] private E_AppStatCounter counterType;

        [Header("Nickname (External)")]
        [SerializeField] private bool useNicknameProvider;

        [Tooltip("If set at runtime via SetNickname, it will override everything else.")]
        [SerializeField] private string fallbackNickname = "Player";

        [Tooltip("Optional provider component that implements INicknameProvider.")]
        [SerializeField] private MonoBehaviour nicknameProvider;

        [Tooltip("If true, will fail if nickname is missing/whitespace (instead of using 'Player').")]
        [SerializeField] private bool requireNickname;

        /// <summary>
        /// Null means no override. SetNickname with null or blank input stores an empty string,
        /// which ResolveNickname also skips, so it acts like ClearNickname.
        /// </summary>
        private string _runtimeNickname;

        public void SetCounter(E_AppStatCounter t) => counterType = t;

        public void SetNickname(string nickname) => _runtimeNickname = (nickname ?? string.Empty).Trim();
        public void ClearNickname() => _runtimeNickname = null;

        [ContextMenu("Increment Counter")]
        public void Increment() => Execute();

        protected override WWWForm BuildFormData()
        {
            if (string.IsNullOrWhiteSpace(tableName))
                throw new Exception("[Mn_AppStatsCounter] tableName is empty.");

            string appId = Mn_AppInfo.Instance != null ? Mn_AppInfo.Instance.AppIdentifier : string.Empty;
            if (string.IsNullOrWhiteSpace(appId))
                throw new Exception("[Mn_AppStatsCounter] AppIdentifier is empty.");

            // A value cast from an int outside the enum maps to null and fails here.
            string counter = CounterToPhpName(counterType);
            if (string.IsNullOrWhiteSpace(counter))
                throw new Exception("[Mn_AppStatsCounter] Invalid counter mapping.");

            string nickname = ResolveNickname();

            // This runs after ResolveNickname has already applied fallbackNickname, so it only
            // fails when the override, the provider and the fallback are all blank.
            if (requireNickname && string.IsNullOrWhiteSpace(nickname))
                throw new Exception("[Mn_AppStatsCounter] Nickname is required but missing.");

            // With requireNickname off and every source blank, the literal "Player" is sent.
            if (string.IsNullOrWhiteSpace(nickname))
                nickname = "Player";

            WWWForm form = new WWWForm();
            form.AddField("client_project", appId);
            form.AddField("table", tableName);
            form.AddField("counter", counter);
            form.AddField("nickname", nickname);
            return form;
        }

        protected override void ExecuteOperation(WWWForm formData)
        {
            SendRequest(formData);
        }

        /// <summary>
        /// Returns the first non-blank candidate in priority order, trimmed, or an empty string
        /// when none exists.
        /// </summary>
        private string ResolveNickname()
        {
            // 1) runtime override
            if (!string.IsNullOrWhiteSpace(_runtimeNickname))
                return _runtimeNickname.Trim();

            // 2) external provider
            if (useNicknameProvider && nicknameProvider != null)
            {
                // The field is typed MonoBehaviour, so the interface is checked here. A component
                // without it is ignored, and resolution falls through to the fallback.
                if (nicknameProvider is INicknameProvider provider)
                {
                    string n = provider.GetNickname();
                    if (!string.IsNullOrWhiteSpace(n))
                        return n.Trim();
                }
                else if (debugMode)
                {
                    Debug.LogWarning($"[Mn_AppStatsCounter] nicknameProvider does not implement INicknameProvider.", this);
                }
            }

            // 3) fallback
            if (!string.IsNullOrWhiteSpace(fallbackNickname))
                return fallbackNickname.Trim();

            return string.Empty;
        }

        /// <summary>
        /// Example: TotalGames becomes "total_games". An unmapped value returns null.
        /// </summary>
        private static string CounterToPhpName(E_AppStatCounter c)
        {
            switch (c)
            {
                case E_AppStatCounter.PlayersTotal:  return "players_total";
                case E_AppStatCounter.TotalGames:    return "total_games";
                case E_AppStatCounter.RenderClicks:  return "render_clicks";
                default: return null;
            }
        }
    }
}
