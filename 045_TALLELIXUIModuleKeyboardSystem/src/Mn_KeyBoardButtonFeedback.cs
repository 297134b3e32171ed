/*
 * Gives a keyboard key click and pointer feedback. A click plays a sound through the keyboard
 * reached from the key's button and runs a shrink-and-restore scale pulse. Pointer events recolor
 * the label text and image. A pressed flag keeps the pressed color while the key is held. On
 * release, the hover or normal color is chosen by where the mouse is.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace TALLELIX.UIModule.KeyboardSystem
{
	[RequireComponent(typeof(Image), typeof(Button))]
	public class Mn_KeyBoardButtonFeedback : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler,
		IPointerDownHandler, IPointerUpHandler
	{
		#region VARIABLES

		#region Component References

		[SerializeField] private Button _button;

		/// <summary>
		/// Used to reach keyboardRef for the click sound. OnValidate fills it from the same
		/// GameObject if it is unset.
		/// </summary>
		[SerializeField] private Mn_KeyboardButton _keyboardButton;

		#endregion

		#region Sound

		[Header("Sound")]
		[SerializeField]
		private AudioClip _clickSound;

		#endregion

		#region Animation

		[Header("Animation")]
		[SerializeField]
		private float _scaleFactor = 0.9f;

		/// <summary>
		/// Seconds for each half of the pulse, so the default pulse lasts 0.2 s in total.
		/// </summary>
		[SerializeField]
		private float _scaleDuration = 0.1f;

		#endregion

		#region Colors

		[SerializeField] private Color _normalColor = Color.white;
		[SerializeField] private Color _hoverColor = Color.gray;
		[SerializeField] private Color _pressedColor = Color.black;

		#endregion

		#region Label component

		[Header("Label")]
		[FormerlySerializedAs("label")]
		[SerializeField]
		private TextMeshProUGUI textLabel;

		[SerializeField] private Image labelImage;

		#endregion

		#region Variables

		private RectTransform _rectTransform;
		private System.Action<AudioClip> _onPlaySound;

		/// <summary>
		/// Set between a handled pointer-down and pointer-up, so a repeated down or up is ignored
		/// and enter and exit leave the pressed color in place.
		/// </summary>
		private bool _isPointerDown;

		#endregion

		#endregion

		#region METHODS

		#region UNITY EVENTS

		private void OnValidate()
		{
			if (_rectTransform is null)
			{
				_rectTransform = GetComponent<RectTransform>();
			}

			if (_keyboardButton is null)
			{
				_keyboardButton = GetComponent<Mn_KeyboardButton>();
			}
		}

		private void Awake()
		{
			_rectTransform = GetComponent<RectTransform>();
			// _button is not looked up here, so it must be assigned in the inspector for clicks to
			// reach OnClick.
			_button.onClick.AddListener(OnClick);
		}

		#endregion

		#region ON CLICK

		private void OnClick()
		{
			// The sound plays before the active check. The early return is there because a
			// coroutine cannot start on an inactive GameObject.
			_keyboardButton.keyboardRef.PlaySound(_clickSound);

			if (!gameObject.activeInHierarchy)
			{
				return;
			}

			StartCoroutine(Feedback());
		}

		#endregion

		#region FEEDBACK COROUTINE

		/// <summary>
		/// With the defaults, the scale goes from 1 to 0.9 over 0.1 s, then back to 1 over another
		/// 0.1 s. The last line leaves the key at unit scale.
		/// </summary>
		private IEnumerator Feedback()
		{
			float time = 0;
			while (time < _scaleDuration)
			{
				time += Time.deltaTime;
				float scale = Mathf.Lerp(1, _scaleFactor, time / _scaleDuration);
				transform.localScale = new Vector3(scale, scale, 1);
				yield return null;
			}

			time = 0;
			while (time < _scaleDuration)
			{
				time += Time.deltaTime;
				float scale = Mathf.Lerp(_scaleFactor, 1, time / _scaleDuration);
				transform.localScale = new Vector3(scale, scale, 1);
				yield return null;
			}

			transform.localScale = Vector3.one;
		}

		#endregion

		#region Pointer Events

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				//Se è un dispositivo mobile il feedback viene disattivato
				return;
			}

			if (_isPointerDown)
			{
				//Se punto è down, il feedback viene disattivato
				return;
			}

			StartCoroutine(SetKeyColor(_hoverColor));
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				//Se è un dispositivo mobile il feedback viene disattivato
				return;
			}

			if (_isPointerDown)
			{
				//Se punto è down, il feedback viene disattivato
				return;
			}

			StartCoroutine(SetKeyColor(_normalColor));
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			if (_isPointerDown)
			{
				//Se punto è già down, il feedback viene disattivato
				return;
			}

			_isPointerDown = true;
			StartCoroutine(SetKeyColor(_pressedColor));
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (!_isPointerDown)
			{
				//Se punto è già up, il feedback viene disattivato
				return;
			}

			_isPointerDown = false;
			var color = _normalColor;
			// Uses the legacy Input mouse position: if the cursor is still over the key, the hover
			// color is restored, otherwise the normal one.
			if (RectTransformUtility.RectangleContainsScreenPoint(_rectTransform, Input.mousePosition))
			{
				color = _hoverColor;
			}

			StartCoroutine(SetKeyColor(color));
		}

		#endregion

		#region Colors

		/// <summary>
		/// Method per impostare il colore del tasto
		/// </summary>
		private IEnumerator SetKeyColor(Color color)
		{
			// Waits one frame before recoloring. The text and the image are each recolored only
			// when they are assigned.
			yield return null;

			//imposta il colore del testo
			if (textLabel != null)
			{
				textLabel.color = color;
			}

			//imposta il colore dell'immagine
			if (labelImage != null)
			{
				labelImage.color = color;
			}
		}

		#endregion

		#endregion
	}
}
