/*
 * Reports one named custom action with an integer value, the app identifier and a nickname. Send
 * starts the base Execute. BuildFormData checks the table, the identifier and the action name, and
 * throws on any failed check. It resolves the nickname in the same order as the counter sender:
 * override, provider, fallback, then "Player". ExecuteOperation posts the form.
 */
using System;
using TALLELIX.Api.PhpConnectionSystem;
using TALLELIX.DesignPattern.Singleton;
using UnityEngine;

namespace TALLELIX.UtilitySystem.AppInfoStats
{
    [DisallowMultipleComponent]
    public sealed class Mn_AppStatsCustomAction : Mn_PhpOperationBase
    {
        [Header("Custom Action")]
        [SerializeField] private string actionName = "OpenedShop"; // <- editable in Inspector & at runtime
        /// <summary>
        /// Sent as it is through the int overload of AddField. No range is enforced, so 0 or
        /// negative values go out unchanged.
        /// </summary>
        [SerializeField] private int value = 1;

        [Header("Nickname (External)")]
        [SerializeField] private bool useNicknameProvider;
        [SerializeField] private string fallbackNickname = "Player";
        [SerializeField] private MonoBehaviour nicknameProvider;
        [SerializeField] private bool requireNickname;
        
        [Header("Optional config (for editor dropdown)")]
        [SerializeField] private SO_AppStatsCustomActionsConfig actionsConfig;

        /// <summary>
        /// Runtime nickname override. Null and empty both count as unset.
        /// </summary>
        private string _runtimeNickname;

        /// <summary>
        /// Null becomes an empty string, which makes the next BuildFormData throw until a non-blank
        /// name is set.
        /// </summary>
        public void SetActionName(string name) => actionName = (name ?? string.Empty).Trim();
        public void SetValue(int v) => value = v;

        public void SetNickname(string nickname) => _runtimeNickname = (nickname ?? string.Empty).Trim();
        public void ClearNickname() => _runtimeNickname = null;

        [ContextMenu("Send Custom Action")]
        public void Send() => Execute();

        protected override WWWForm BuildFormData()
        {
            if (string.IsNullOrWhiteSpace(tableName))
                throw new Exception("[Mn_AppStatsCustomAction] tableName is empty.");

            string appId = Mn_AppInfo.Instance != null ? Mn_AppInfo.Instance.AppIdentifier : string.Empty;
            if (string.IsNullOrWhiteSpace(appId))
                throw new Exception("[Mn_AppStatsCustomAction] AppIdentifier is empty.");

            if (string.IsNullOrWhiteSpace(actionName))
                throw new Exception("[Mn_AppStatsCustomAction] actionName is empty.");

            string nickname = ResolveNickname();

            // This is checked after the fallback has been applied, so with a non-blank
            // fallbackNickname it never throws.
            if (requireNickname && string.IsNullOrWhiteSpace(nickname))
                throw new Exception("[Mn_AppStatsCustomAction] Nickname is required but missing.");

            // When requireNickname is false and every source is blank, the literal "Player" is
            // sent.
            if (string.IsNullOrWhiteSpace(nickname))
                nickname = "Player";

            WWWForm form = new WWWForm();
            form.AddField("client_project", appId);
            form.AddField("table", tableName);
            form.AddField("action_name", actionName);
            form.AddField("value", value);
            form.AddField("nickname", nickname);
            return form;
        }

        protected override void ExecuteOperation(WWWForm formData)
        {
            SendRequest(formData);
        }

        /// <summary>
        /// Picks the runtime override first. Next comes the provider's nickname, when the provider
        /// is enabled and the component implements INicknameProvider. Last comes fallbackNickname.
        /// Each candidate is trimmed, and blank ones are skipped.
        /// </summary>
        private string ResolveNickname()
        {
            // 1) runtime override
            if (!string.IsNullOrWhiteSpace(_runtimeNickname))
                return _runtimeNickname.Trim();

            // 2) external provider
            if (useNicknameProvider && nicknameProvider != null)
            {
                if (nicknameProvider is INicknameProvider provider)
                {
                    string n = provider.GetNickname();
                    if (!string.IsNullOrWhiteSpace(n))
                        return n.Trim();
                }
                else if (debugMode)
                {
                    Debug.LogWarning("[Mn_AppStatsCustomAction] nicknameProvider does not implement INicknameProvider.", this);
                }
            }

            // 3) fallback
            if (!string.IsNullOrWhiteSpace(fallbackNickname))
                return fallbackNickname.Trim();

            return string.Empty;
        }
    }
}
