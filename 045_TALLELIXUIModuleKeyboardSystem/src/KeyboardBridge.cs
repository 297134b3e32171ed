using System;

namespace TALLELIX.UIModule.KeyboardSystem
{
	/// <summary>
	/// Links input fields, keyboards and keys without references between them.
	/// </summary>
	public static class KeyboardBridge
	{
		/// <summary>
		/// Raised when a field asks for the keyboard, with where typed characters and backspaces go.
		/// </summary>
		public static event Action<Action<char>, Action> onSummonKeyboard;

		/// <summary>
		/// Raised when the case changes; the action, when given, runs after the next character key.
		/// </summary>
		public static event Action<bool, Action> onCharacterSizeChange;

		public static void OnSummonKeyboard(Action<char> onCharacterPressed, Action onBackspacePressed) =>
			onSummonKeyboard?.Invoke(onCharacterPressed, onBackspacePressed);

		public static void OnCharacterSizeChange(bool isCapital, Action onClickWhenCapital) =>
			onCharacterSizeChange?.Invoke(isCapital, onClickWhenCapital);
	}
}
