/*
 * Caps the text length of the TMP input field on this object: Awake copies maxCharacters into the
 * field's own limit and subscribes a value-changed listener. The listener truncates longer text
 * and keeps currentCharacters in step. OnDestroy removes the listener.
 */
using UnityEngine;
using TMPro;

namespace TALLELIX.UIModule.CharLimiterSystem
{
    /// <summary>
    /// Limits the number of characters that can be entered in a TMP InputField.
    /// </summary>
    [RequireComponent(typeof(TMP_InputField))]
    public class Mn_CharLimiter : MonoBehaviour
    {
        [Tooltip("Maximum number of characters allowed in the input field.")]
        public int maxCharacters = 20;

        [Tooltip("Current number of characters entered.")]
        public int currentCharacters = 0;

        private TMP_InputField inputField;

        private void Awake()
        {
            inputField = GetComponent<TMP_InputField>();
            // Copied once, so later changes to maxCharacters are enforced only by the listener.
            inputField.characterLimit = maxCharacters;
            inputField.onValueChanged.AddListener(OnTextChanged);
            // Counts any starting text, since the listener fires only on later edits.
            currentCharacters = inputField.text.Length;
        }

        private void OnTextChanged(string newText)
        {
            if (newText.Length > maxCharacters)
            {
                // With maxCharacters 20, a 25-character paste keeps its first 20 characters.
                newText = newText.Substring(0, maxCharacters);
                inputField.text = newText;
            }
            currentCharacters = newText.Length;
        }

        private void OnDestroy()
        {
            if (inputField != null)
            {
                inputField.onValueChanged.RemoveListener(OnTextChanged);
            }
        }
    }
}
