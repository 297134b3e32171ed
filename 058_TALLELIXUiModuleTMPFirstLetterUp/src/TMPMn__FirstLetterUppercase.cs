/*
 * Capitalizes the first non-whitespace character of a TMP_InputField on the same GameObject, or of
 * a TMP_Text when no input field is present. OnEnable caches both references, wires input events
 * in Play Mode and runs one pass. Edits then flow through OnValueChanged or OnEndEdit into
 * CapitalizeInput and the shared Capitalize routine, which writes the result back. The
 * _internalChange flag keeps that write-back from re-entering through onValueChanged. In Edit Mode
 * only a plain label is processed.
 */
using TMPro;
using UnityEngine;

namespace TALLELIX.UiModule.TMPFirstLetterUppercase
{
    [ExecuteAlways, DisallowMultipleComponent]
    public class TMPMn__FirstLetterUppercase : MonoBehaviour
    {
        [Header("Input Field options")]
        [Tooltip("Se true, capitalizza mentre si digita; se false, solo a fine edit.")]
        [SerializeField] private bool applyWhileTyping = true;
        [Tooltip("Rimuove gli spazi iniziali prima di capitalizzare.")]
        [SerializeField] private bool trimLeadingWhitespace = false;

        [Header("Text options")]
        [Tooltip("Applica anche in Editor per i TMP_Text (non input).")]
        [SerializeField] private bool runInEditModeForTMPText = true;

        private TMP_InputField _input;
        private TMP_Text _label;
        /// <summary>
        /// True only while Capitalize assigns text, so callbacks raised by that assignment return
        /// at once instead of recursing.
        /// </summary>
        private bool _internalChange;

        private void Awake() => CacheRefs();

        private void OnEnable()
        {
            CacheRefs();
            // Event wiring and the initial pass happen only in Play Mode, and the input field
            // takes precedence over a label.
            if (Application.isPlaying)
            {
                WireInputEvents();
                // Per i Text normali non serve applicare continuamente; però una passata iniziale può tornare utile
                if (_input) { string t = _input.text; Capitalize(ref t, trimLeadingWhitespace, restoreCaret:false); }
                else if (_label) ApplyToLabel();
            }
            else
            {
                // In Edit Mode: solo per TMP_Text, una passata (opzionale)
                if (runInEditModeForTMPText && _label && !_input) ApplyToLabel();
            }
        }

        private void OnDisable()
        {
            if (_input)
            {
                _input.onValueChanged.RemoveListener(OnValueChanged);
                _input.onEndEdit.RemoveListener(OnEndEdit);
            }
        }

        private void OnValidate()
        {
            // Chiamato in editor quando cambi i campi dell’Inspector
            CacheRefs();
            if (!Application.isPlaying && runInEditModeForTMPText && _label && !_input)
                ApplyToLabel();
        }

        /// <summary>
        /// Searches only for missing references, so the repeated calls from Awake, OnEnable and
        /// OnValidate don't redo a lookup that already succeeded.
        /// </summary>
        private void CacheRefs()
        {
            if (!_input) TryGetComponent(out _input);
            if (!_label) TryGetComponent(out _label);
        }

        private void WireInputEvents()
        {
            if (!_input) return;

            // Removing first keeps each listener registered at most once, however often this runs.
            _input.onValueChanged.RemoveListener(OnValueChanged);
            _input.onEndEdit.RemoveListener(OnEndEdit);

            // With applyWhileTyping off, capitalization happens only when editing ends.
            if (applyWhileTyping) _input.onValueChanged.AddListener(OnValueChanged);
            _input.onEndEdit.AddListener(OnEndEdit);
        }

        private void OnValueChanged(string _) => CapitalizeInput(restoreCaret:true);
        private void OnEndEdit(string _) => CapitalizeInput(restoreCaret:false);

        private void CapitalizeInput(bool restoreCaret)
        {
            if (_internalChange || _input == null) return;
            string t = _input.text;
            Capitalize(ref t, trimLeadingWhitespace, restoreCaret);
        }

        private void ApplyToLabel()
        {
            if (_label == null) return;
            string t = _label.text ?? string.Empty;
            Capitalize(ref t, trimLeadingWhitespace, restoreCaret:false);
        }

        private void Capitalize(ref string text, bool trimLead, bool restoreCaret)
        {
            if (_internalChange) return;
            if (text == null) { text = string.Empty; return; }

            string original = text;

            // Salta eventuali spazi iniziali per trovare il primo char “reale”
            int firstNonWS = 0;
            while (firstNonWS < original.Length && char.IsWhiteSpace(original[firstNonWS])) firstNonWS++;
            // Empty or all-whitespace text returns before any assignment, so nothing is written
            // back.
            if (firstNonWS >= original.Length) return;

            // Appunta caret (utile solo per input)
            int anchor = 0, focus = 0;
            if (restoreCaret && _input)
            {
                // The selection is read before the text is replaced, so it can be restored
                // afterwards.
                anchor = _input.selectionStringAnchorPosition;
                focus  = _input.selectionStringFocusPosition;
            }

            // Trim opzionale degli spazi iniziali
            if (trimLead && firstNonWS > 0)
                original = original.Substring(firstNonWS);

            // Indice del primo char reale nell’eventuale stringa già “ri-sliced”
            int idx = 0;
            // For example, "  abc" with trimming becomes "abc" with idx 0, giving "Abc". Without
            // trimming, idx is 2, giving "  Abc".
            if (!trimLead) idx = firstNonWS;

            // Applica capitalizzazione
            char[] chars = original.ToCharArray();
            if (idx < chars.Length)
                chars[idx] = char.ToUpper(chars[idx]);

            string updated = new string(chars);

            // The flag stays set around the assignments, so the onValueChanged raised by setting
            // _input.text returns early.
            _internalChange = true;

            if (_input)
            {
                _input.text = updated;

                if (restoreCaret)
                {
                    // Trimmed characters sat before the caret, so positions shift left by their
                    // count: caret 5 in "  abc" becomes 3 in "Abc". Max pins a caret that was
                    // inside the removed spaces at 0.
                    int shift = trimLead ? firstNonWS : 0;
                    int a = Mathf.Max(0, anchor - shift);
                    int f = Mathf.Max(0, focus  - shift);
                    _input.selectionStringAnchorPosition = a;
                    _input.selectionStringFocusPosition  = f;
                }
            }
            else if (_label)
            {
                _label.text = updated;
            }

            _internalChange = false;
            text = updated; // ref out
        }

        /// <summary>Applica subito (es. dal bottone) per input o testo.</summary>
        public void ApplyNow()
        {
            // This goes through CapitalizeInput, so the _internalChange guard applies.
            if (_input) CapitalizeInput(restoreCaret:false);
            else if (_label) ApplyToLabel();
        }
    }
}
