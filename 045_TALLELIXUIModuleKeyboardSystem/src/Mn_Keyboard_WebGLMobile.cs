using TMPro;
using UnityEngine;

namespace TALLELIX.UIModule.KeyboardSystem
{
	/// <summary>
	/// Lets a focused single-line field submit on Enter on mobile browsers, and accepts text pushed
	/// from the server.
	/// </summary>
	[RequireComponent(typeof(TMP_InputField))]
	public class Mn_Keyboard_WebGLMobile : MonoBehaviour
	{
		#region  VARIABLES

		[Header("Options")]
		[Tooltip("Invia OnSubmit quando si preme Invio (solo single-line).")]
		[SerializeField]
		private bool submitOnEnter = true;

		private TMP_InputField _field;

		[Header("Debug")]
		[SerializeField] private bool logDebug;

		#endregion

		#region METHODS

		#region UNITY EVENTS

		private void Awake()
		{
			_field = GetComponent<TMP_InputField>();
			if (_field == null)
			{
				if (logDebug)
				{
					Debug.LogError("[Mn_Keyboard_WebGLMobile] Nessun TMP_InputField trovato sul GameObject.", this);
				}

				// Disabling stops Update, but SetTextFromServer checks _field itself.
				enabled = false;
			}
		}

		private void OnEnable()
		{
		}

		/// <summary>
		/// Quando il campo è attivo, se si preme Invio (Enter) questo script invia il testo in callback onEndEdit
		/// </summary>
		private void Update()
		{
			if (_field == null)
			{
				return;
			}

			if (!submitOnEnter)
			{
				return;
			}

			if (!_field.isFocused)
			{
				return;
			} //Solo single-line

			// Multi-line fields keep Enter as a newline, so they are left alone.
			if (_field.lineType != TMP_InputField.LineType.SingleLine)
			{
				return;
			}

			// Both the main Return key and keypad Enter submit the text.
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
			{
				//Prendi il testo corrente
				var txt = _field.text;

				//Invia il testo in onEndEdit
				_field.onEndEdit?.Invoke(txt);

				// Chiudi la tastiera mobile
				_field.DeactivateInputField(false);
			}
		}

		#endregion
		
		#region HANDLE FROM SERVER

		/// <summary>
		/// Aggiorna il testo arrivato lato server
		/// </summary>
		/// <param name="newValue"></param>
		public void SetTextFromServer(string newValue)
		{
			if (_field == null)
			{
				return;
			}

			if (newValue == null)
			{
				newValue = string.Empty;
			}

			if (_field.isFocused)
			{
				//Non sovrascrivere mentre l'utente sta scrivendo
				return;
			}

			//Se il testo è uguale, non aggiorno
			if (string.Equals(_field.text, newValue, System.StringComparison.Ordinal))
			{
				return;
			}

			//Aggiorna il testo senza scatenare ulteriori eventi
			_field.SetTextWithoutNotify(newValue);
			// SetTextWithoutNotify skips the change events, so the label is refreshed by hand.
			_field.ForceLabelUpdate();
		}
		#endregion
		#endregion
	}
}
