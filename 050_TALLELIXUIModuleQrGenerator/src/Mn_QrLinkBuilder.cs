/*
 * Builds the URL that a QR code encodes by appending a list of named query parameters to a base
 * URL. Alternatively it returns a fixed override URL that bypasses the parameters entirely. Each
 * parameter takes either a stored value or a fresh random GUID. Every build records the values it
 * used in _lastResolvedValues, and FireParamEvents later hands those recorded values to each
 * parameter's event. BuildFinalUrl therefore has to run before FireParamEvents for the events to
 * carry the values that are in the URL. Parameter names are trimmed and matched case-insensitively
 * throughout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace TALLELIX.UIModule.QrGenerator
{
    [DisallowMultipleComponent]
    public sealed class Mn_QrLinkBuilder : MonoBehaviour
    {
        [Header("Parametri URL")]
        [SerializeField] private List<ParamItem> parameters = new();

        // ðŸ”¥ runtime-only cache: contiene i valori risolti nell'ultimo build
        private readonly Dictionary<string, string> _lastResolvedValues =
            new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Kept in step with _overrideFinalUrl: both are set together and cleared together.
        /// </summary>
        private bool _useOverrideUrl;
        private string _overrideFinalUrl;

        public void SetOverrideFinalUrl(string url)
        {
            // A null or whitespace argument clears the override instead of storing an empty URL.
            _overrideFinalUrl = string.IsNullOrWhiteSpace(url) ? null : url.Trim();
            _useOverrideUrl = !string.IsNullOrWhiteSpace(_overrideFinalUrl);
        }

        public void ClearOverrideFinalUrl()
        {
            _overrideFinalUrl = null;
            _useOverrideUrl = false;
        }

        public bool HasOverrideFinalUrl =>
            _useOverrideUrl && !string.IsNullOrWhiteSpace(_overrideFinalUrl);

        public string GetOverrideFinalUrl()
        {
            return _overrideFinalUrl;
        }

        // ----------------- API semplice per codice -----------------

        public void AddOrUpdateParam(string name, string value)
        {
            if (string.IsNullOrWhiteSpace(name))
                return;

            // Se esiste giÃ , aggiorna, altrimenti aggiungi con evento vuoto "pulito"
            int idx = FindParamIndex(name);
            // Matching ignores case and surrounding spaces, so "ID " updates an entry named "id"
            // and renames it to "ID". The entry keeps its existing onValue listeners, and this
            // overload always switches it to UseEditorValue.
            if (idx >= 0)
            {
                parameters[idx].name = name.Trim();
                parameters[idx].value = value ?? string.Empty;
                parameters[idx].mode = ParamValueMode.UseEditorValue;
            }
            else
            {
                parameters.Add(new ParamItem
                {
                    name = name.Trim(),
                    value = value ?? string.Empty,
                    mode = ParamValueMode.UseEditorValue,
                    onValue = new UnityEvent<string>()
                });
            }
        }

        /// <summary>
        /// Same matching rules as the two-argument overload, but the caller chooses the mode, for
        /// example RandomOnGenerate.
        /// </summary>
        public void AddOrUpdateParam(string name, string value, ParamValueMode mode)
        {
            if (string.IsNullOrWhiteSpace(name))
                return;

            int idx = FindParamIndex(name);
            if (idx >= 0)
            {
                parameters[idx].name = name.Trim();
                parameters[idx].value = value ?? string.Empty;
                parameters[idx].mode = mode;
            }
            else
            {
                parameters.Add(new ParamItem
                {
                    name = name.Trim(),
                    value = value ?? string.Empty,
                    mode = mode,
                    onValue = new UnityEvent<string>()
                });
            }
        }

        public void RemoveParam(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return;

            int idx = FindParamIndex(name);
            // When names repeat, only the first match is removed.
            if (idx >= 0)
                parameters.RemoveAt(idx);
        }

        public void ClearParams()
        {
            parameters.Clear();
        }

        public bool TryGetParam(string name, out string value)
        {
            value = null;

            if (string.IsNullOrWhiteSpace(name))
                return false;

            int idx = FindParamIndex(name);
            if (idx < 0)
                return false;

            // Nota: ritorna il valore "base" serializzato (non risolto).
            value = parameters[idx].mode == ParamValueMode.UseEditorValue ? parameters[idx].value : "(RandomOnGenerate)";
            return true;
        }

        public bool TryGetLastResolvedValue(string name, out string value)
        {
            value = null;
            if (string.IsNullOrWhiteSpace(name))
                return false;

            return _lastResolvedValues.TryGetValue(name.Trim(), out value);
        }

        public Dictionary<string, string> GetLastResolvedValuesCopy()
        {
            // Returns a new dictionary, so callers cannot change the cache that FireParamEvents
            // reads.
            return new Dictionary<string, string>(_lastResolvedValues, StringComparer.InvariantCultureIgnoreCase);
        }

        // ----------------- Costruzione URL -----------------

        public string BuildFinalUrl(string baseUrl)
        {
            if (HasOverrideFinalUrl)
            {
                // Clearing here prevents values from an earlier parameter build being reported for
                // a URL that did not use them.
                _lastResolvedValues.Clear();
                return _overrideFinalUrl;
            }

            // Each call draws new GUIDs for random-mode parameters, so two calls produce different
            // URLs and overwrite the cache each time.
            Dictionary<string, string> kv = BuildParamDictionaryFromSerialized(_lastResolvedValues); // ðŸ”¥ aggiorna cache
            return BuildFinalUrlStatic(baseUrl, kv);
        }

        /// <summary>Da chiamare dopo il refresh del QR per evitare layout rebuild nel frame di generazione.</summary>
        public void FireParamEvents()
        {
            if (HasOverrideFinalUrl)
                return;

            if (parameters == null || parameters.Count == 0)
                return;

            foreach (ParamItem p in parameters)
            {
                if (p == null || p.onValue == null)
                    continue;

                if (string.IsNullOrWhiteSpace(p.name))
                {
                    // An entry with a blank name was never resolved into the URL, so its event
                    // receives an empty string.
                    p.onValue.Invoke(string.Empty);
                    continue;
                }

                // An entry added after the last build has no cached value and receives an empty
                // string.
                if (!_lastResolvedValues.TryGetValue(p.name.Trim(), out string raw))
                    raw = string.Empty;

                p.onValue.Invoke(raw);
            }
        }

        // ----------------- Helpers -----------------

        private int FindParamIndex(string name)
        {
            if (parameters == null || parameters.Count == 0)
                return -1;

            for (int i = 0; i < parameters.Count; i++)
            {
                if (string.Equals(parameters[i].name?.Trim(), name?.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    return i;
            }

            return -1;
        }

        private Dictionary<string, string> BuildParamDictionaryFromSerialized(Dictionary<string, string> resolved)
        {
            var dict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            // The cache is cleared in place, so after this call it holds only this build's values;
            // a null argument gets a local dictionary that is discarded.
            if (resolved == null)
                resolved = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            else
                resolved.Clear();

            if (parameters == null)
                return dict;

            foreach (ParamItem p in parameters)
            {
                if (p == null || string.IsNullOrWhiteSpace(p.name))
                    continue;

                string key = p.name.Trim();

                string val;
                if (p.mode == ParamValueMode.RandomOnGenerate)
                {
                    // The "N" format gives 32 hex digits with no hyphens.
                    val = Guid.NewGuid().ToString("N");

                    // (Opzionale ma MOLTO utile per debug): aggiorna anche la UI in editor/Inspector.
                    if (p.value != val)
                        p.value = val;
                }
                else
                {
                    val = p.value ?? string.Empty;
                }

                // Two entries whose names differ only in case or spacing share one key, so the
                // later entry's value wins.
                dict[key] = val;
                resolved[key] = val;
            }

            return dict;
        }

        private static string BuildFinalUrlStatic(string baseUrl, Dictionary<string, string> kv)
        {
            // An empty base URL becomes "about:blank" rather than producing a bare query string.
            if (string.IsNullOrEmpty(baseUrl))
                baseUrl = "about:blank";

            if (kv == null || kv.Count == 0)
                return baseUrl;

            var sb = new System.Text.StringBuilder(baseUrl);
            // If the base already contains '?', every pair is joined with '&', so "page?x=1" plus
            // id=7 becomes "page?x=1&id=7". Pairs follow the dictionary's enumeration order.
            bool hasQuestion = baseUrl.Contains("?");

            foreach (KeyValuePair<string, string> kvp in kv)
            {
                sb.Append(hasQuestion ? '&' : '?');
                hasQuestion = true;

                // Both key and value are escaped, so characters such as '&' or '=' inside a value
                // cannot split it into extra pairs.
                sb.Append(UnityWebRequest.EscapeURL(kvp.Key));
                sb.Append('=');
                sb.Append(UnityWebRequest.EscapeURL(kvp.Value ?? string.Empty));
            }

            return sb.ToString();
        }

        /// <summary>
        /// A single serialized query parameter. Its onValue event is raised by FireParamEvents with
        /// the value used in the last build.
        /// </summary>
        [Serializable]
        private class ParamItem
        {
            [Tooltip("Nome del parametro, es. id, token, user")]
            public string name;

            [Tooltip("Valore (usato se mode=UseEditorValue). Ignorato se mode=RandomOnGenerate.")]
            public string value;

            [Tooltip("Come impostare il valore del parametro in fase di generazione.")]
            public ParamValueMode mode;

            [Tooltip("Evento chiamato con il VALORE della variabile quando il QR viene generato.")]
            public UnityEvent<string> onValue;
        }
    }
}
