using TMPro;
using UnityEngine;

namespace TALLELIX.UIModule.KeyboardSystem
{
	[RequireComponent(typeof(TMP_InputField))]
	public class Mn_TextInputFieldWithKeyboard : MonoBehaviour
	{
		/// <summary>
		/// Hidden and filled by OnValidate, so it must be set in the editor before play.
		/// </summary>
		[SerializeField] [HideInInspector] private TMP_InputField inputField;

		private void OnValidate()
		{
			if (inputField == null)
			{
				inputField = GetComponent<TMP_InputField>();
			}
		}

		/// <summary>
		/// The listener is added on each enable and removed on each disable.
		/// </summary>
		private void OnEnable()
		{
			//Se il campo di testo (inputField) non è readOnly, ovvero sola lettura, allora
			//si attiva l'evento che permette di invocare la tastiera con OnSummonKeyboard(), e 
			//si passano due parametri all' evento => OnCharacterPressed che si occupa di scrivere 
			//un certo carattere e OnBackspacePressed che si occupa di eliminare l'ultima lettera
			if (inputField.readOnly)
			{
				return;
			}

			//evento
			inputField.onSelect.AddListener(OnInputSelected);
		}

		private void OnDisable()
		{
			inputField.onSelect.RemoveListener(OnInputSelected);
		}

		private void OnInputSelected(string _)
		{
			KeyboardBridge.OnSummonKeyboard(OnCharacterPressed, OnBackspacePressed);
		}
		
		//OnCharacterPressed() viene invocato quando un tasto carattere viene cliccato,
		//e aggiunge il carattere passato come argomento.
		private void OnCharacterPressed(char character) =>
			inputField.text += character;

		//OnBackspacePressed() viene invocato quando il tasto backspace viene cliccato,
		//e rimuove l'ultimo carattere del campo di testo.
		private void OnBackspacePressed()
		{
			// An empty field is left as it is, since slicing an empty string would throw.
			if (inputField.text.Length <= 0)
			{
				return;
			}

			// Removes one UTF-16 unit, so half of a surrogate pair could remain.
			inputField.text = inputField.text[..^1];
		}
	}
}
