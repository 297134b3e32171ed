using System;
using UnityEngine;

namespace TALLELIX.UIModule.KeyboardSystem
{
	/// <summary>
	/// On-screen keyboard: inits its keys, and sends what they type to the field that last
	/// summoned it through KeyboardBridge.
	/// </summary>
	public class Mn_Keyboard : MonoBehaviour
	{
		[SerializeField] private AudioSource audioSource;

		private Action<char> _onCharacterPressed;
		private Action _onBackspacePressed;

		private void Awake()
		{
			KeyboardBridge.onSummonKeyboard += OnSummonKeyboard;
			foreach (Mn_KeyboardButton button in GetComponentsInChildren<Mn_KeyboardButton>(true))
			{
				button.Init(this);
			}
		}

		private void OnDestroy()
		{
			KeyboardBridge.onSummonKeyboard -= OnSummonKeyboard;
		}

		private void OnSummonKeyboard(Action<char> onCharacterPressed, Action onBackspacePressed)
		{
			_onCharacterPressed = onCharacterPressed;
			_onBackspacePressed = onBackspacePressed;
		}

		public void ReceiveCharacter(char character) => _onCharacterPressed?.Invoke(character);

		/// <summary>
		/// Wired in the Inspector to the backspace key's button.
		/// </summary>
		public void Backspace() => _onBackspacePressed?.Invoke();

		public void PlaySound(AudioClip clip)
		{
			if (audioSource == null || clip == null) return;
			audioSource.clip = clip;
			audioSource.Play();
		}
	}
}
