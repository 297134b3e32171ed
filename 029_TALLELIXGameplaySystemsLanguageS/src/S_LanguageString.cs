/*
 * Stores per-language texts as a serialized list of key/value pairs and resolves one for a
 * requested language id, matching keys case-insensitively. When the id is blank or unmatched, it
 * returns the first non-blank translation, then `fallback`, then an empty string. `Value` and the
 * implicit conversion to string use the manager's current language in play mode and the same
 * blank-id fallback in edit mode.
 */
using System;
using TALLELIX.Data.DictionarySystem;
using UnityEngine;

namespace TALLELIX.GameplaySystems.LanguageSystem
{
    [Serializable]
    public struct S_LanguageString
    {
        [Tooltip("Optional: quick fallback if a translation is missing.")]
        [SerializeField] private string fallback;

        /// <summary>
        /// Lookups scan `translations.list` linearly in list order. An earlier key shadows a later
        /// one that differs only in case.
        /// </summary>
        [Tooltip("LanguageId -> Text")]
        [SerializeField] private S_Dictionary<string, string> translations;

        public string Fallback => fallback;

        /// <summary>
        /// Returns `Get("")` in edit mode, or when no manager instance is found, so the result is
        /// the first non-blank translation or the fallback.
        /// </summary>
        public string Value
        {
            get
            {
                if (!Application.isPlaying) return Get(string.Empty);
                string lang = string.Empty;
                if (Mn_LanguageManager.Instance != null) lang = Mn_LanguageManager.Instance.CurrentLanguageId;
                return Get(lang);
            }
        }

        /// <summary>
        /// Worked example: with {it: "Ciao", en: ""}, `Get("EN")` matches "en" and returns "". A
        /// found key returns its value even when blank. `Get("de")` finds no key and returns
        /// "Ciao", the first non-blank value.
        /// </summary>
        public string Get(string languageId)
        {
            translations.Initialize();

            if (!string.IsNullOrWhiteSpace(languageId) && TryGetInternal(languageId, out string val))
                return val ?? string.Empty;

            // fallback: prima entry non vuota
            if (translations.list != null)
            {
                foreach (var bi in translations.list)
                {
                    if (bi == null) continue;
                    if (!string.IsNullOrWhiteSpace(bi.value))
                        return bi.value;
                }
            }

            return fallback ?? string.Empty;
        }

        /// <summary>
        /// Overwrites the value of the first key matching `languageId` case-insensitively, keeping
        /// its stored casing; otherwise appends a new pair. A blank id is ignored.
        /// </summary>
        public void Set(string languageId, string value)
        {
            if (string.IsNullOrWhiteSpace(languageId)) return;

            translations.Initialize();
            if (translations.list == null) translations.list = new System.Collections.Generic.List<BiType<string, string>>();

            for (int i = 0; i < translations.list.Count; i++)
            {
                var bi = translations.list[i];
                if (bi == null) continue;
                if (string.Equals(bi.key, languageId, StringComparison.OrdinalIgnoreCase))
                {
                    bi.value = value;
                    return;
                }
            }

            translations.list.Add(new BiType<string, string>(languageId, value));
        }

        /// <summary>
        /// Returns true whenever a key matches, even if its value is null or empty.
        /// </summary>
        public bool TryGet(string languageId, out string value)
        {
            value = null;
            if (string.IsNullOrWhiteSpace(languageId)) return false;
            translations.Initialize();
            return TryGetInternal(languageId, out value);
        }

        private bool TryGetInternal(string languageId, out string value)
        {
            value = null;
            if (translations.list == null) return false;

            for (int i = 0; i < translations.list.Count; i++)
            {
                var bi = translations.list[i];
                if (bi == null) continue;
                if (string.Equals(bi.key, languageId, StringComparison.OrdinalIgnoreCase))
                {
                    value = bi.value;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Converts through `Value`, so the text depends on play mode and on the manager's current
        /// language at the moment of conversion.
        /// </summary>
        public static implicit operator string(S_LanguageString s) => s.Value;
    }
}
