using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.UIModule.KeyboardSystem
{
	/// <summary>
	/// Base of the keyboard's keys: the keyboard that inits it, its label and its button's click.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public abstract class Mn_KeyboardButton : MonoBehaviour
	{
		[SerializeField] protected TextMeshProUGUI label;

		protected Mn_Keyboard keyboard;
		public Mn_Keyboard keyboardRef => keyboard;

		/// <summary>
		/// Called by the keyboard on its Awake.
		/// </summary>
		public virtual void Init(Mn_Keyboard keyboard)
		{
			this.keyboard = keyboard;
			GetComponent<Button>().onClick.AddListener(OnButtonClicked);
			UpdateLabel();
		}

		protected abstract string GetGameObjName();

		protected virtual string GetButtonLabel() => string.Empty;

		protected virtual void UpdateLabel()
		{
			if (label != null) label.text = GetButtonLabel();
		}

		protected virtual void OnButtonClicked()
		{
		}

		/// <summary>
		/// In the editor the key is named and labelled after what it types.
		/// </summary>
		private void OnValidate()
		{
			gameObject.name = GetGameObjName();
			UpdateLabel();
		}
	}
}
