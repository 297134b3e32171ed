/*
 * Sends its character to the keyboard when clicked. Through KeyboardBridge it switches letters
 * between upper and lower case and leaves other characters unchanged. A callback received with a
 * case change runs after each click, which lets a one-letter shift revert.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.UIModule.KeyboardSystem
{
	[RequireComponent(typeof(Button), typeof(Image))]
	public class Mn_KeyboardCharacterButton : Mn_KeyboardButton
	{
		[SerializeField]
		private char character;

		private char _effectiveCharacter;
		private Action _onClickWhenCapital;
		
		public override void Init(Mn_Keyboard keyboard)
		{
			base.Init(keyboard);
			KeyboardBridge.onCharacterSizeChange -= OnCharacterSizeChange;
			// Removing the handler first keeps repeated Init calls from subscribing it twice.
			KeyboardBridge.onCharacterSizeChange += OnCharacterSizeChange;
			_effectiveCharacter = character;
		}

		private void OnDestroy()
		{
			KeyboardBridge.onCharacterSizeChange -= OnCharacterSizeChange;
		}

		protected override string GetGameObjName() => $"Character Button [{character}]";

		protected override string GetButtonLabel()
		{
			// Before Init runs, the effective character is still '\0', so it falls back to the
			// serialized one.
			if (_effectiveCharacter == '\0')
			{
				_effectiveCharacter = character;
			}
			
			return (Application.isPlaying ? _effectiveCharacter : character).ToString();
		}

		protected override void OnButtonClicked()
		{
			base.OnButtonClicked();
			if(!keyboard) return;

			keyboard.ReceiveCharacter(_effectiveCharacter);
			_onClickWhenCapital?.Invoke();
		}

		private void OnCharacterSizeChange(bool isCapital, Action onClickWhenCapital)
		{
			if (!char.IsLetter(character))
			{
				return;
			}

			_onClickWhenCapital = onClickWhenCapital;
			
			_effectiveCharacter = isCapital ? char.ToUpper(character) : char.ToLower(character);
			UpdateLabel();
		}
	}
}
