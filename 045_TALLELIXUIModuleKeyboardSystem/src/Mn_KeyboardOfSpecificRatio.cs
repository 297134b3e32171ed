/*
 * At start, spawns the vertical keyboard prefab under this object's parent when the screen is
 * taller than wide, otherwise the horizontal one. Then it destroys itself.
 */
using UnityEngine;

namespace TALLELIX.UIModule.KeyboardSystem
{
	public class Mn_KeyboardOfSpecificRatio : MonoBehaviour
	{
		[SerializeField]
		private Mn_Keyboard horizontalKeyboardPrefab;
		
		[SerializeField]
		private Mn_Keyboard verticalKeyboardPrefab;
		
		private void Start()
		{
			var screenRatio = (float)Screen.width / Screen.height;

			Instantiate(screenRatio < 1f ? verticalKeyboardPrefab : horizontalKeyboardPrefab, transform.parent);
			
			Destroy(gameObject);
		}
	}
}
