/*
 * Moves the caps key through three phases on each click (0→1→2→0) and shows the sprite for each
 * phase. It broadcasts the letter case through KeyboardBridge. Phase 1 also sends a callback that
 * returns to phase 0 and lowercase after one letter. Phase 2 stays capital.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.UIModule.KeyboardSystem
{
	[RequireComponent(typeof(Button), typeof(Image))]
	public class Mn_KeyboardCapsButton : Mn_KeyboardButton
	{
		[SerializeField]
		private Sprite[] capsPhasesSprites = new Sprite[3];

		[Header("Caps Button")]
		[SerializeField]
		private Image labelImage;
		
		private byte _capitalPhase;

		protected override string GetGameObjName() => "Character Button [Caps]";

		protected override void UpdateLabel()
		{
			labelImage.sprite = capsPhasesSprites[_capitalPhase];
		}

		protected override void OnButtonClicked()
		{
			base.OnButtonClicked();
			if(!keyboard) return;

			_capitalPhase = (byte)((_capitalPhase + 1) % 3);
			labelImage.sprite = capsPhasesSprites[_capitalPhase];

			KeyboardBridge.OnCharacterSizeChange(_capitalPhase > 0,
				_capitalPhase == 1 ? () =>
				{
					_capitalPhase = 0;
					labelImage.sprite = capsPhasesSprites[0];
					KeyboardBridge.OnCharacterSizeChange(false, null);
				} : null);
			UpdateLabel();
		}
	}
}
