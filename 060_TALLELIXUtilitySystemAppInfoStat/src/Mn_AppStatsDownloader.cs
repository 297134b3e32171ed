/*
 * Fetches the stored stats for the current app and table, converts the server's string-keyed
 * series into time-keyed dictionaries, and publishes the result. Download starts the base Execute,
 * and BuildFormData sends only the identifier and the table. A JSON reply whose status is
 * "success" becomes an S_AppStats. That value is initialized, written to the optional
 * scriptableObject and then passed to OnStatsDownloaded. Blank, unparsable or non-success replies
 * change nothing.
 */
using System;
using TALLELIX.Api.PhpConnectionSystem;
using TALLELIX.Data.DictionarySystem;
using TALLELIX.DesignPattern.Singleton;
using TALLELIX.UtilitySystems.TimeOnlineSystem;
using UnityEngine;

namespace TALLELIX.UtilitySystem.AppInfoStats
{
    [DisallowMultipleComponent]
    public class Mn_AppStatsDownloader : Mn_PhpOperationBase
    {
        [Header("Output")]
        [SerializeField] private SO_AppStats scriptableObject;

        [Header("Callbacks")]
        [SerializeField] public Action<S_AppStats> OnStatsDownloaded;

        [ContextMenu("Download Stats")]
        public void Download()
        {
            Execute();
        }

        protected override WWWForm BuildFormData()
        {
            if (string.IsNullOrWhiteSpace(tableName))
                throw new Exception("[Mn_AppStatsDownloader] tableName is empty.");

            string appId = Mn_AppInfo.Instance != null ? Mn_AppInfo.Instance.AppIdentifier : string.Empty;
            if (string.IsNullOrWhiteSpace(appId))
                throw new Exception("[Mn_AppStatsDownloader] AppIdentifier is empty.");

            WWWForm form = new WWWForm();
            form.AddField("client_project", appId);
            form.AddField("table", tableName);
            return form;
        }

        protected override void ExecuteOperation(WWWForm form)
        {
            SendRequest(form);
        }

        protected override void OnRawJsonReceived(string json)
        {
            // The base handler runs first, before any parsing or early return.
            base.OnRawJsonReceived(json);

            if (string.IsNullOrWhiteSpace(json))
                return;

            S_AppStatsResponse resp;
            // JsonUtility throws on malformed JSON. The exception is caught here and treated as no
            // data.
            try
            {
                resp = JsonUtility.FromJson<S_AppStatsResponse>(json);
            }
            catch
            {
                if (debugMode)
                    Debug.LogWarning("[Mn_AppStatsDownloader] Invalid JSON for S_AppStatsResponse.", this);
                return;
            }

            if (resp == null)
                return;

            // The comparison ignores case, so "Success" or "SUCCESS" also pass.
            if (!string.Equals(resp.status, "success", StringComparison.OrdinalIgnoreCase))
            {
                if (debugMode)
                    Debug.LogWarning($"[Mn_AppStatsDownloader] Server returned non-success: {resp.message}", this);
                return;
            }

            // Totals and averageTime are copied directly. Only the keyed series are converted.
            S_AppStats dataNew = new S_AppStats
            {
                id = resp.id,
                clientProject = resp.clientProject ?? string.Empty,

                playTimes = ConvertTimeKeyDict(resp.playTimes),
                playerLogins = ConvertTimeKeyDict(resp.playerLogins),
                gamesPlayed = ConvertTimeKeyDict(resp.gamesPlayed),
                renderClicks = ConvertTimeKeyDict(resp.renderClicks),

                playersTotal = resp.playersTotal,
                totalGames = resp.totalGames,
                renderClicksTotal = resp.renderClicksTotal,

                averageTime = resp.averageTime,

                customActions = ConvertCustomActions(resp.customActions)
            };

            // The value is initialized before it is stored or handed to listeners.
            dataNew.Initialize();

            if (scriptableObject != null)
                scriptableObject.data = dataNew;

            OnStatsDownloaded?.Invoke(dataNew);
        }

        /// <summary>
        /// Keys arrive as strings holding Unix times in milliseconds. Entries whose key fails
        /// TryParseUnixMs are dropped without notice, and values are copied unchanged.
        /// </summary>
        private static S_Dictionary<S_TimeAPIResponse, float> ConvertTimeKeyDict(S_Dictionary<string, float> src)
        {
            S_Dictionary<S_TimeAPIResponse, float> dst = default;
            dst.Initialize();

            if (src.list == null)
                return dst;

            for (int i = 0; i < src.list.Count; i++)
            {
                string keyRaw = src.list[i].key;
                float val = src.list[i].value;

                if (AppStatsTimeUtil.TryParseUnixMs(keyRaw, out long ms))
                {
                    S_TimeAPIResponse key = S_TimeAPIResponse.FromUnixMilliseconds(ms);
                    // The key actually stored is whatever MakeUnique returns after checking
                    // candidates against the entries already in dst.
                    key = AppStatsTimeUtil.MakeUnique(key, k => DictHasKey(dst, k));
                    dst[key] = val;
                }
            }

            return dst;
        }

        /// <summary>
        /// Same conversion for string values. A null value is stored as an empty string.
        /// </summary>
        private static S_Dictionary<S_TimeAPIResponse, string> ConvertTimeKeyDict(S_Dictionary<string, string> src)
        {
            S_Dictionary<S_TimeAPIResponse, string> dst = default;
            dst.Initialize();

            if (src.list == null)
                return dst;

            for (int i = 0; i < src.list.Count; i++)
            {
                string keyRaw = src.list[i].key;
                string val = src.list[i].value ?? string.Empty;

                if (AppStatsTimeUtil.TryParseUnixMs(keyRaw, out long ms))
                {
                    S_TimeAPIResponse key = S_TimeAPIResponse.FromUnixMilliseconds(ms);
                    key = AppStatsTimeUtil.MakeUnique(key, k => DictHasKey(dst, k));
                    dst[key] = val;
                }
            }

            return dst;
        }

        /// <summary>
        /// Custom action names stay string keys. Each series keeps its total, and its event times
        /// are converted like the other series.
        /// </summary>
        private static S_Dictionary<string, S_CustomActionSeriesData> ConvertCustomActions(S_Dictionary<string, S_CustomActionSeriesResponse> src)
        {
            S_Dictionary<string, S_CustomActionSeriesData> dst = default;
            dst.Initialize();

            if (src.list == null)
                return dst;

            for (int i = 0; i < src.list.Count; i++)
            {
                // A null action name is stored under the empty string.
                string name = src.list[i].key ?? string.Empty;
                S_CustomActionSeriesResponse r = src.list[i].value;

                // A null series yields total 0 and an empty events dictionary. The default
                // dictionary has no list, so ConvertTimeKeyDict returns early.
                S_CustomActionSeriesData d = new S_CustomActionSeriesData
                {
                    total = r != null ? r.total : 0,
                    events = ConvertTimeKeyDict(r != null ? r.events : default)
                };

                d.Initialize();
                dst[name] = d;
            }

            return dst;
        }

        private static S_Dictionary<S_TimeAPIResponse, S_CustomActionEvent> ConvertTimeKeyDict(S_Dictionary<string, S_CustomActionEvent> src)
        {
            S_Dictionary<S_TimeAPIResponse, S_CustomActionEvent> dst = default;
            dst.Initialize();

            if (src.list == null)
                return dst;

            for (int i = 0; i < src.list.Count; i++)
            {
                string keyRaw = src.list[i].key;
                S_CustomActionEvent ev = src.list[i].value;
                // Each event is normalized before its key is checked, and events with unparsable
                // keys are then dropped.
                ev.Normalize();

                if (AppStatsTimeUtil.TryParseUnixMs(keyRaw, out long ms))
                {
                    S_TimeAPIResponse key = S_TimeAPIResponse.FromUnixMilliseconds(ms);
                    key = AppStatsTimeUtil.MakeUnique(key, k => DictHasKey(dst, k));
                    dst[key] = ev;
                }
            }

            return dst;
        }

        /// <summary>
        /// Linear scan that compares each stored key with Equals. Returns false for a dictionary
        /// that has no list.
        /// </summary>
        private static bool DictHasKey<TV>(S_Dictionary<S_TimeAPIResponse, TV> d, S_TimeAPIResponse key)
        {
            d.Initialize();
            if (d.list == null)
                return false;

            for (int i = 0; i < d.list.Count; i++)
            {
                if (d.list[i].key.Equals(key))
                    return true;
            }

            return false;
        }
    }
}
