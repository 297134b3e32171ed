/*
 * Keeps the list of selectable languages and the index of the current one, and raises
 * `OnLanguageChanged` with the new language id when the index changes. Awake, OnEnable, OnValidate
 * and each play-mode scene load first normalise the list and clamp the index. They then push the
 * languages into an optional dropdown. The dropdown can be a TMP or legacy UI dropdown and is
 * reached only through cached reflection, so neither package is referenced at compile time. On
 * every refresh the options are rebuilt with the current language first and selected at index 0.
 * Because of this, dropdown positions never map straight to list indices, and dropdown callbacks
 * resolve the language by text through `SelectLanguage_FromEditorEvent`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TALLELIX.DesignPattern.Singleton;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TALLELIX.GameplaySystems.LanguageSystem
{
    /// <summary>
    /// Central language selector (global via singleton).
    /// Keep a list of languages (id + displayName) and notifies UI via OnLanguageChanged.
    /// </summary>
    [DefaultExecutionOrder(-900)]
    public class Mn_LanguageManager : Mn_Singleton<Mn_LanguageManager>
    {
        /// <summary>
        /// One selectable language. `SafeId` and `SafeDisplay` let either field stand in for the
        /// other when one is blank.
        /// </summary>
        [Serializable]
        public class LanguageDef
        {
            [Tooltip("Stable id (e.g. it, en, fr). If empty, Display Name will be used as id.")]
            public string id = "en";

            [Tooltip("What you want to see in dropdowns (e.g. English, Italiano).")]
            public string displayName = "English";

            /// <summary>
            /// Falls back to `displayName` when `id` is blank. For example, `id` "" and
            /// `displayName` "Deutsch" gives `SafeId` "Deutsch". It is empty only if both are
            /// blank, and `SanityFixLanguages` rules that out.
            /// </summary>
            public string SafeId => !string.IsNullOrWhiteSpace(id) ? id : (displayName ?? string.Empty);
            /// <summary>
            /// Mirror of `SafeId`: `displayName` "" and `id` "fr" gives `SafeDisplay` "fr".
            /// </summary>
            public string SafeDisplay => !string.IsNullOrWhiteSpace(displayName) ? displayName : (id ?? string.Empty);
        }

        /// <summary>
        /// Applied only in play mode in Awake. It also gates the scene-load auto-find in
        /// `HandleSceneLoaded`.
        /// </summary>
        [Header("Persistence")]
        [SerializeField] private bool dontDestroyOnLoad = true;

        /// <summary>
        /// Order matters: `currentLanguageIndex` and `SetLanguageByIndex` address this list by
        /// position.
        /// </summary>
        [Header("Languages")]
        [SerializeField] private List<LanguageDef> languages = new()
        {
            new LanguageDef{ id = "it", displayName = "Italiano" },
            new LanguageDef{ id = "en", displayName = "English" },
            new LanguageDef{ id = "fr", displayName = "Français" },
        };

        /// <summary>
        /// Index into `languages`, not into the dropdown. Every reader clamps it to 0..Count-1 and
        /// writes the clamped value back.
        /// </summary>
        [Header("Current")]
        [SerializeField] private int currentLanguageIndex = 0;

        /// <summary>
        /// Typed as `UnityEngine.Object` so any dropdown component can be assigned. Its members are
        /// reached only through the reflection cache built by `CacheDropdownReflection`.
        /// </summary>
        [Header("Dropdown Sync (Optional)")]
        [Tooltip("Assign TMP_Dropdown or UnityEngine.UI.Dropdown here (always linkable).")]
        [SerializeField] private UnityEngine.Object languageDropdown;

        /// <summary>
        /// Checked both in `HandleSceneLoaded` (together with `dontDestroyOnLoad`) and again inside
        /// `TryAutoFindDropdown_PlayMode`.
        /// </summary>
        [Tooltip("PlayMode: if dropdown is null, try to find one in scene on sceneLoaded.")]
        [SerializeField] private bool autoFindDropdownInScene = true;

        [Tooltip("Editor: if dropdown is null, try to find one in scene when scene changes (safe & debounced).")]
        [SerializeField] private bool autoFindDropdownInSceneInEditor = true;

        /// <summary>
        /// Passed as the `notify` argument when a dropdown callback selects a language, so false
        /// changes the index silently.
        /// </summary>
        [Tooltip("If true, SelectLanguage_FromEditorEvent will invoke OnLanguageChanged.")]
        [SerializeField] private bool notifyOnDropdownChange = true;

        /// <summary>
        /// Order-sensitive hash of the language list, recomputed by `SanityFixLanguages` and
        /// `OnValidate`. It is serialized but hidden in the Inspector.
        /// </summary>
        [SerializeField, HideInInspector] private int _languagesSignature;

        /// <summary>
        /// True while the options are being rewritten or the selection forced. During that time
        /// `SelectLanguage_FromEditorEvent` ignores any callback the dropdown fires, so the rebuild
        /// cannot re-enter the selection logic.
        /// </summary>
        private bool _suppressDropdownCallback;
        /// <summary>
        /// Re-entrancy guard for `RefreshDropdownOptionsAndSelection`: a nested call made while a
        /// refresh runs returns at once.
        /// </summary>
        private bool _isRefreshingDropdown;

        // Cached reflection per dropdown legacy/TMP (niente pacchetti richiesti a livello di asmdef)
        private object _ddInstance;
        /// <summary>
        /// Each reflection field below is null when the assigned dropdown type lacks that member.
        /// Every consumer checks for null before use.
        /// </summary>
        private Type _ddType;
        private MethodInfo _miRefreshShownValue;      // RefreshShownValue()
        private MethodInfo _miSetValueWithoutNotify;  // SetValueWithoutNotify(int)
        private PropertyInfo _piValue;                // value (get/set) - fallback se non esiste WithoutNotify
        private PropertyInfo _piOptions;              // options
        private Type _optionDataType;                 // OptionData
        /// <summary>
        /// `GetOptionText` tries this property before `_fiOptionText`. `CreateOptionData` writes
        /// through the property only if it has a setter, otherwise through the field.
        /// </summary>
        private PropertyInfo _piOptionText;           // OptionData.text (prop oppure field, gestito sotto)
        private FieldInfo _fiOptionText;              // OptionData.text (field fallback)

        /// <summary>
        /// Resolved with `FindObjectOfType` on every access. It returns null when no active manager
        /// is loaded, and callers pay for a scene search each time.
        /// </summary>
        public static Mn_LanguageManager Instance => FindObjectOfType<Mn_LanguageManager>();

        /// <summary>
        /// Receives the new `CurrentLanguageId`, or an empty string when the list is empty. It is
        /// never raised when the requested index equals the current one.
        /// </summary>
        public event Action<string> OnLanguageChanged;

        /// <summary>
        /// Exposes the live list, not a copy.
        /// </summary>
        public IReadOnlyList<LanguageDef> Languages => languages;
        public int CurrentLanguageIndex => currentLanguageIndex;

        /// <summary>
        /// The getter also repairs `currentLanguageIndex`. For example, index 5 with three
        /// languages is stored back as 2 and returns that entry's `SafeId`.
        /// </summary>
        public string CurrentLanguageId
        {
            get
            {
                if (languages == null || languages.Count == 0) return string.Empty;
                currentLanguageIndex = Mathf.Clamp(currentLanguageIndex, 0, languages.Count - 1);
                return languages[currentLanguageIndex]?.SafeId ?? string.Empty;
            }
        }

        public string CurrentLanguageDisplay
        {
            get
            {
                if (languages == null || languages.Count == 0) return string.Empty;
                currentLanguageIndex = Mathf.Clamp(currentLanguageIndex, 0, languages.Count - 1);
                return languages[currentLanguageIndex]?.SafeDisplay ?? string.Empty;
            }
        }

        /// <summary>
        /// The order matters: the list is cleaned before the index is clamped, and the reflection
        /// cache is built before the dropdown is refreshed.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // `DontDestroyOnLoad` is only valid in play mode, so edit-mode Awake calls skip it.
            if (dontDestroyOnLoad && Application.isPlaying)
                DontDestroyOnLoad(gameObject);

            SanityFixLanguages();
            // `Mathf.Max` keeps the upper bound at 0 for an empty list, so `Clamp(x, 0, 0)` yields
            // 0 instead of an inverted range.
            currentLanguageIndex = Mathf.Clamp(currentLanguageIndex, 0, Mathf.Max(0, languages.Count - 1));

            CacheDropdownReflection();
            RefreshDropdownOptionsAndSelection();

            // Removing before adding ensures a single subscription even if Awake runs more than
            // once on the same object.
            SceneManager.sceneLoaded -= HandleSceneLoaded;
            SceneManager.sceneLoaded += HandleSceneLoaded;
        }

        /// <summary>
        /// Rebuilds the cache on each enable, since `languageDropdown` may have been reassigned
        /// while the component was disabled.
        /// </summary>
        private void OnEnable()
        {
            CacheDropdownReflection();
            RefreshDropdownOptionsAndSelection();
        }

        private void OnDestroy()
        {
            // Detaches from the static `SceneManager` event so it no longer holds a reference to
            // this destroyed object.
            SceneManager.sceneLoaded -= HandleSceneLoaded;
        }

        private void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // `sceneLoaded` can also be raised outside play mode; those calls are ignored.
            if (!Application.isPlaying) return;

            // Auto-find runs only for a persistent manager whose dropdown reference is empty. A
            // dropdown that was destroyed with the previous scene compares equal to null under
            // Unity's overloaded `==`, so it is replaced here.
            if (dontDestroyOnLoad && autoFindDropdownInScene && languageDropdown == null)
                TryAutoFindDropdown_PlayMode();

            CacheDropdownReflection();
            RefreshDropdownOptionsAndSelection();
        }

        private void OnValidate()
        {
            // Non scatenare drammi in Editor anche se l'Inspector ricarica lo stesso ScriptableObject ad ogni click.
            SanityFixLanguages();

            // Same clamp as in Awake, because Inspector edits can shrink the list below the stored
            // index.
            currentLanguageIndex = Mathf.Clamp(currentLanguageIndex, 0, Mathf.Max(0, languages.Count - 1));

            // Cache signature (serve per future estensioni / debug)
            _languagesSignature = ComputeLanguagesSignature();

            // Rebinds to whatever dropdown is now assigned in the Inspector and re-syncs its
            // options.
            CacheDropdownReflection();
            RefreshDropdownOptionsAndSelection();
        }

        /// <summary>
        /// Normalises the list in place: a null list becomes empty, null entries are removed, and
        /// entries with both fields blank become "en"/"English". After this every entry has a
        /// non-blank `SafeId` and `SafeDisplay`.
        /// </summary>
        private void SanityFixLanguages()
        {
            if (languages == null) languages = new List<LanguageDef>();

            // Iterates backwards so that `RemoveAt` does not shift entries that have not been
            // visited yet.
            for (int i = languages.Count - 1; i >= 0; i--)
            {
                if (languages[i] == null)
                {
                    languages.RemoveAt(i);
                    continue;
                }

                // Se id e displayName sono vuoti, riempi almeno qualcosa
                if (string.IsNullOrWhiteSpace(languages[i].id) && string.IsNullOrWhiteSpace(languages[i].displayName))
                {
                    // Duplicates are allowed here. Several blank entries each become
                    // "en"/"English", and id lookups then stop at the first one.
                    languages[i].id = "en";
                    languages[i].displayName = "English";
                }
            }

            _languagesSignature = ComputeLanguagesSignature();
        }

        /// <summary>
        /// Classic 17/31 rolling hash over the count and each entry's safe strings, wrapping on
        /// overflow inside `unchecked`. An empty list gives 17*31+0 = 527. Swapping two entries
        /// changes the result.
        /// </summary>
        private int ComputeLanguagesSignature()
        {
            unchecked
            {
                int h = 17;
                h = h * 31 + (languages?.Count ?? 0);

                if (languages != null)
                {
                    for (int i = 0; i < languages.Count; i++)
                    {
                        var l = languages[i];
                        if (l == null) continue;
                        // Usa solo i valori "safe" per fare diff robusto
                        h = h * 31 + (l.SafeId?.GetHashCode() ?? 0);
                        h = h * 31 + (l.SafeDisplay?.GetHashCode() ?? 0);
                    }
                }

                return h;
            }
        }

        // -------------------------
        // Public API
        // -------------------------

        public void SetLanguageByIndex(int index, bool notify = true)
        {
            // Se manca la lista: fallback sicuro, niente eventi "a caso"
            if (languages == null || languages.Count == 0)
            {
                // With no languages the index is reset to 0 and, when `notify` is set, listeners
                // get an empty id.
                currentLanguageIndex = 0;
                RefreshDropdownOptionsAndSelection();
                if (notify) OnLanguageChanged?.Invoke(string.Empty);
                return;
            }

            // Out-of-range input is clamped, not rejected. For example, -3 selects 0, and 9 with
            // three languages selects 2.
            int newIndex = Mathf.Clamp(index, 0, languages.Count - 1);

            // IMPORTANTISSIMO: se lo stesso valore arriva due volte (Inspector/Dropdown), NON sparare eventi.
            if (currentLanguageIndex == newIndex)
            {
                // Same index: only the dropdown is re-synced, and no event is raised, even when
                // `notify` is true.
                RefreshDropdownOptionsAndSelection();
                return;
            }

            // The index is stored before the refresh, because the refresh reads
            // `currentLanguageIndex` to decide which option goes first.
            currentLanguageIndex = newIndex;

            RefreshDropdownOptionsAndSelection();

            // Raised after the dropdown refresh, so listeners see the dropdown already showing the
            // new language.
            if (notify)
                OnLanguageChanged?.Invoke(CurrentLanguageId);
        }

        /// <summary>
        /// Delegates to `SetLanguageByIndex`, so clamping, duplicate suppression and notification
        /// follow its rules.
        /// </summary>
        public void SetLanguageById(string languageId, bool notify = true)
        {
            if (languages == null || languages.Count == 0)
            {
                currentLanguageIndex = 0;
                RefreshDropdownOptionsAndSelection();
                if (notify) OnLanguageChanged?.Invoke(string.Empty);
                return;
            }

            // A blank id selects index 0 instead of being ignored.
            if (string.IsNullOrWhiteSpace(languageId))
            {
                SetLanguageByIndex(0, notify);
                return;
            }

            for (int i = 0; i < languages.Count; i++)
            {
                // Case-insensitive, first match wins: "EN" selects the "en" entry. An id matching
                // no entry falls through to index 0.
                if (string.Equals(languages[i].SafeId, languageId, StringComparison.OrdinalIgnoreCase))
                {
                    SetLanguageByIndex(i, notify);
                    return;
                }
            }

            // fallback
            SetLanguageByIndex(0, notify);
        }

        /// <summary>
        /// Returns the list of known language ids (one per line definition).
        /// </summary>
        public List<string> GetLanguageIds()
        {
            // Skips null and blank ids, so the result can be shorter than `languages` if the list
            // was not normalised.
            List<string> result = new List<string>();
            if (languages == null) return result;

            foreach (var lang in languages)
            {
                if (lang == null) continue;
                string id = lang.SafeId;
                if (string.IsNullOrWhiteSpace(id)) continue;
                result.Add(id);
            }

            return result;
        }

        /// <summary>
        /// Returns the list of labels that should be shown in UI dropdowns (displayName if available, otherwise id).
        /// The order matches languages, and dropdown value 0 should map to languages[0].
        /// </summary>
        public List<string> GetLanguageDisplayNames()
        {
            // Once `SanityFixLanguages` has run, no entry is skipped, so index i here corresponds
            // to `languages[i]`. `RefreshDropdownOptionsAndSelection` relies on that to pick the
            // current name.
            List<string> result = new List<string>();
            if (languages == null) return result;

            foreach (var lang in languages)
            {
                if (lang == null) continue;
                string display = lang.SafeDisplay;
                if (string.IsNullOrWhiteSpace(display)) continue;
                result.Add(display);
            }

            return result;
        }

        /// <summary>
        /// This is designed for Inspector dropdown callbacks (TMP_Dropdown / Unity UI Dropdown).
        /// </summary>
        public void SelectLanguage_FromEditorEvent(string languageIdOrDisplay)
        {
            // Set during programmatic option rebuilds. Callbacks fired by those rebuilds are
            // dropped here, so they cannot change the language.
            if (_suppressDropdownCallback) return;
            if (string.IsNullOrWhiteSpace(languageIdOrDisplay)) return;
            if (languages == null || languages.Count == 0) return;

            // 1) prova per id
            for (int i = 0; i < languages.Count; i++)
            {
                // Ids are tried before display names. For the default list, "fr" matches an id;
                // "Français" matches nothing as an id and is found in the second pass. Text that
                // matches neither leaves the selection unchanged.
                var l = languages[i];
                if (l == null) continue;
                if (string.Equals(l.SafeId, languageIdOrDisplay, StringComparison.OrdinalIgnoreCase))
                {
                    SetLanguageByIndex(i, notifyOnDropdownChange);
                    return;
                }
            }

            // 2) poi per displayName
            for (int i = 0; i < languages.Count; i++)
            {
                var l = languages[i];
                if (l == null) continue;
                if (string.Equals(l.SafeDisplay, languageIdOrDisplay, StringComparison.OrdinalIgnoreCase))
                {
                    SetLanguageByIndex(i, notifyOnDropdownChange);
                    return;
                }
            }
        }

        // -------------------------
        // Dropdown support (linkable + reflection)
        // -------------------------

        private void CacheDropdownReflection()
        {
            // Rebuilt from scratch each time, and every member is cleared first. A dropdown of a
            // different type therefore never keeps `MethodInfo` objects bound to the previous
            // type.
            _ddInstance = (languageDropdown != null) ? languageDropdown : null;
            _ddType = _ddInstance != null ? _ddInstance.GetType() : null;

            _miRefreshShownValue = null;
            _miSetValueWithoutNotify = null;
            _piValue = null;
            _piOptions = null;
            _optionDataType = null;
            _piOptionText = null;
            _fiOptionText = null;

            if (_ddType == null) return;

            // RefreshShownValue() esiste in Unity UI Dropdown e TMP_Dropdown.
            _miRefreshShownValue = _ddType.GetMethod("RefreshShownValue",
                BindingFlags.Public | BindingFlags.Instance);

            // SetValueWithoutNotify(int) esiste in Unity UI Dropdown e anche in TMP_Dropdown (in versioni recenti).
            _miSetValueWithoutNotify = _ddType.GetMethod("SetValueWithoutNotify",
                BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(int) }, null);

            // These are looked up by their Unity member names ("value", "options"). A renamed
            // member simply leaves the field null.
            _piValue = _ddType.GetProperty("value", BindingFlags.Public | BindingFlags.Instance);
            _piOptions = _ddType.GetProperty("options", BindingFlags.Public | BindingFlags.Instance);

            // `OptionData` is expected as a nested type of the dropdown class. Without it, options
            // cannot be read or created, and the refresh falls back to selection only.
            _optionDataType = _ddType.GetNestedType("OptionData", BindingFlags.Public | BindingFlags.NonPublic);

            if (_optionDataType != null)
            {
                // OptionData.text può essere property O field in base a TMP/versione
                _piOptionText = _optionDataType.GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
                // Both the property and the field are looked up. Whichever exists is used, with
                // the property preferred.
                _fiOptionText = _optionDataType.GetField("text", BindingFlags.Public | BindingFlags.Instance);
            }
        }

        /// <summary>
        /// Rewrites the dropdown options so the current language is option 0, and selects 0 without
        /// notification. Existing `OptionData` objects are reused by matching text where possible.
        /// The whole body runs under `_isRefreshingDropdown`, and the options rewrite also runs
        /// under `_suppressDropdownCallback`.
        /// </summary>
        private void RefreshDropdownOptionsAndSelection()
        {
            if (_isRefreshingDropdown) return;
            // No dropdown assigned means there is nothing to sync. The manager works without one.
            if (languageDropdown == null) return;

            _isRefreshingDropdown = true;

            try
            {
                // Covers a reference assigned after the last cache build, for example by
                // serialization.
                if (_ddType == null)
                {
                    // prova a ricacciare cache (utile se la reference viene assegnata via reflection/serializzazione)
                    CacheDropdownReflection();
                }

                if (_ddType == null)
                    return;

                // Prendi la lista options dal dropdown
                var optionsList = GetOptionsList();
                // Options that cannot be read or created leave the existing items untouched; only
                // index 0 is selected.
                if (optionsList == null || _optionDataType == null)
                {
                    // Se non riusciamo a gestire gli options, almeno allineiamo la selezione senza toccare le opzioni.
                    RefreshDropdownSelectionOnly_Fallback();
                    return;
                }

                // ====== IMPORTANTE ======
                // Il Dropdown "mostra" sempre options[value].
                // Se quindi vogliamo che il primo elemento SIA la lingua corrente, dobbiamo PORTARE davanti
                // l'option della lingua corrente e impostare value = 0.
                //
                // Così "il valore attuale" è sempre il primo item nella lista.
                // ========================

                List<string> langNames = GetLanguageDisplayNames();
                // The options list is left as it is and the selection is forced to 0.
                if (langNames.Count == 0)
                {
                    // Niente lingue: tieni vuoto e selezione 0 (default)
                    SetDropdownValueNoNotify(0);
                    RefreshShownValueSafe();
                    return;
                }

                // Clamped against the name count and written back. With a normalised list this
                // equals clamping against `languages.Count`.
                int clampedIndex = Mathf.Clamp(currentLanguageIndex, 0, langNames.Count - 1);
                currentLanguageIndex = clampedIndex;

                string currentName = langNames[clampedIndex];

                // Riordino logico (nomi): mettiamo la lingua corrente in testa, poi le altre (senza duplicati)
                List<string> reordered = new List<string>(langNames.Count);
                // Worked example: names [Italiano, English, Français] and current index 2 give
                // [Français, Italiano, English], and the dropdown then selects 0.
                reordered.Add(currentName);

                for (int i = 0; i < langNames.Count; i++)
                {
                    if (i == clampedIndex) continue;
                    reordered.Add(langNames[i]);
                }

                // Cache OptionData esistenti per nome (se presenti), così non perdiamo oggetti (evita garbage)
                Dictionary<string, object> existingByText = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                // Records which texts already handed out their reused `OptionData`, so one
                // existing option object is never placed in the list twice.
                HashSet<string> consumed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // Options with blank text are never reused. When two options share a text
                // (compared case-insensitively), only the first is kept as a candidate.
                for (int i = 0; i < optionsList.Count; i++)
                {
                    object opt = optionsList[i];
                    string optText = GetOptionText(opt);
                    if (string.IsNullOrWhiteSpace(optText)) continue;

                    // Se ci sono duplicati, tieni il primo
                    if (!existingByText.ContainsKey(optText))
                        existingByText.Add(optText, opt);
                }

                // Costruisci newOptions nell'ordine di 'reordered'
                List<object> newOptions = new List<object>(reordered.Count);

                for (int i = 0; i < reordered.Count; i++)
                {
                    string wanted = reordered[i];

                    // A second wanted entry with the same text finds its name already consumed and
                    // gets a freshly created option instead.
                    if (existingByText.TryGetValue(wanted, out object reused) && reused != null && !consumed.Contains(wanted))
                    {
                        newOptions.Add(reused);
                        consumed.Add(wanted);
                        continue;
                    }

                    // A failed creation returns null and that name is skipped. The rebuilt list
                    // can then be shorter than `reordered`.
                    object created = CreateOptionData(wanted);
                    if (created != null)
                        newOptions.Add(created);
                }

                // Aggiorna lista options IN PLACE
                _suppressDropdownCallback = true;

                // The original `IList` is cleared and refilled instead of being replaced, so the
                // dropdown keeps the same options instance it already references.
                try
                {
                    // clear + add (stesso IList, quindi vedi la UI aggiornarsi)
                    optionsList.Clear();

                    for (int i = 0; i < newOptions.Count; i++)
                        optionsList.Add(newOptions[i]);

                    // PRIMO elemento = lingua corrente -> indice 0
                    SetDropdownValueNoNotify(0);

                    // Forza refresh UI
                    RefreshShownValueSafe();
                }
                finally
                {
                    // Reset in `finally`, so an exception thrown through reflection cannot leave
                    // dropdown callbacks permanently ignored.
                    _suppressDropdownCallback = false;
                }
            }
            finally
            {
                // Also reset in `finally`, because a stuck flag would make every later refresh
                // return immediately.
                _isRefreshingDropdown = false;
            }
        }

        /// <summary>
        /// Selects index 0 without touching the options. The item shown is whatever already sits
        /// first, which may not be the current language.
        /// </summary>
        private void RefreshDropdownSelectionOnly_Fallback()
        {
            _suppressDropdownCallback = true;

            try
            {
                SetDropdownValueNoNotify(0);
                RefreshShownValueSafe();
            }
            finally
            {
                _suppressDropdownCallback = false;
            }
        }

        private IList GetOptionsList()
        {
            if (_piOptions == null || _ddInstance == null) return null;
            // Returns null when the property value is not an `IList`, which sends the caller to
            // the selection-only fallback.
            return _piOptions.GetValue(_ddInstance) as IList;
        }

        private string GetOptionText(object optionData)
        {
            if (optionData == null) return string.Empty;

            // The property is tried first. A non-string value is treated as empty text, which
            // excludes that option from reuse.
            if (_piOptionText != null)
                return _piOptionText.GetValue(optionData) as string ?? string.Empty;

            if (_fiOptionText != null)
                return _fiOptionText.GetValue(optionData) as string ?? string.Empty;

            return string.Empty;
        }

        private object CreateOptionData(string text)
        {
            if (_optionDataType == null) return null;

            try
            {
                // Needs a public parameterless constructor. Any exception from creation or from
                // setting the text returns null instead of propagating.
                object opt = Activator.CreateInstance(_optionDataType);

                // set text
                if (_piOptionText != null && _piOptionText.CanWrite)
                    _piOptionText.SetValue(opt, text);
                else if (_fiOptionText != null)
                    _fiOptionText.SetValue(opt, text);

                return opt;
            }
            catch
            {
                return null;
            }
        }

        private void SetDropdownValueNoNotify(int value)
        {
            if (_ddInstance == null) return;

            // `SetValueWithoutNotify` is preferred because it changes the selection without
            // raising the dropdown's value-changed event.
            if (_miSetValueWithoutNotify != null)
            {
                _miSetValueWithoutNotify.Invoke(_ddInstance, new object[] { value });
                return;
            }

            // Fallback: prova a settare value direttamente (può generare eventi se onValueChanged è già stato registrato runtime,
            // ma nella maggior parte dei casi funziona durante il setup).
            if (_piValue != null && _piValue.CanWrite)
            {
                // Skipped when `value` is missing or read-only, so in that case the selection is
                // not changed at all.
                _piValue.SetValue(_ddInstance, value);
            }
        }

        /// <summary>
        /// Invokes `RefreshShownValue` only when the dropdown type has it; otherwise nothing is
        /// redrawn.
        /// </summary>
        private void RefreshShownValueSafe()
        {
            if (_ddInstance == null) return;

            if (_miRefreshShownValue != null)
            {
                _miRefreshShownValue.Invoke(_ddInstance, null);
                return;
            }
        }

        // -------------------------
        // Auto-find dropdown (PlayMode + Editor)
        // -------------------------

        private void TryAutoFindDropdown_PlayMode()
        {
            if (!autoFindDropdownInScene) return;
            if (languageDropdown != null) return;

            // TMP_Dropdown
            Type tmpType = Type.GetType("TMPro.TMP_Dropdown, Unity.TextMeshPro");
            // `Type.GetType` with an assembly-qualified name returns null when that assembly is
            // not loaded. A TMP dropdown is searched first, then a legacy UI dropdown.
            if (tmpType != null)
            {
                var found = FindFirstSceneObjectOfType(tmpType, includeInactive: false);
                if (found != null)
                {
                    languageDropdown = found;
                    return;
                }
            }

            // Unity UI Dropdown
            Type uiType = Type.GetType("UnityEngine.UI.Dropdown, UnityEngine.UI");
            if (uiType != null)
            {
                var found = FindFirstSceneObjectOfType(uiType, includeInactive: false);
                if (found != null)
                {
                    languageDropdown = found;
                    return;
                }
            }
        }

        /// <summary>
        /// Edit-mode variant of the auto-find. It is gated by `autoFindDropdownInSceneInEditor` and
        /// accepts inactive dropdowns.
        /// </summary>
        private void TryAutoFindDropdown_EditorSafe()
        {
            if (!autoFindDropdownInSceneInEditor) return;
            if (languageDropdown != null) return;

            // Editor: includeInactive true perché spesso in setup il dropdown è disattivo.
            Type tmpType = Type.GetType("TMPro.TMP_Dropdown, Unity.TextMeshPro");
            if (tmpType != null)
            {
                var found = FindFirstSceneObjectOfType(tmpType, includeInactive: true);
                if (found != null)
                {
                    languageDropdown = found;
                    return;
                }
            }

            Type uiType = Type.GetType("UnityEngine.UI.Dropdown, UnityEngine.UI");
            if (uiType != null)
            {
                var found = FindFirstSceneObjectOfType(uiType, includeInactive: true);
                if (found != null)
                {
                    languageDropdown = found;
                    return;
                }
            }
        }

        /// <summary>
        /// Ritorna il primo UnityEngine.Object valido di un certo tipo (saltando quelli inattivi se includeInactive è false).
        /// Usa Resources.FindObjectsOfTypeAll per essere compatibile anche quando Unity sta inizializzando.
        /// </summary>
        private UnityEngine.Object FindFirstSceneObjectOfType(Type t, bool includeInactive)
        {
            if (t == null) return null;

            // `Resources.FindObjectsOfTypeAll` also lists inactive objects and loaded objects
            // outside scenes, so the only filter applied below is the active-in-hierarchy check.
            UnityEngine.Object[] all = Resources.FindObjectsOfTypeAll(t);
            if (all == null || all.Length == 0) return null;

            for (int i = 0; i < all.Length; i++)
            {
                var o = all[i];
                if (o == null) continue;

                // Only components are checked for activity. Any other `UnityEngine.Object` of the
                // type is accepted as found.
                if (!includeInactive && o is UnityEngine.Component c)
                {
                    if (!c.gameObject.activeInHierarchy) continue;
                }

                // Returns the first match in the order the array lists them. When several
                // dropdowns qualify, the choice among them is not controlled here.
                return o;
            }

            return null;
        }
    }
}
