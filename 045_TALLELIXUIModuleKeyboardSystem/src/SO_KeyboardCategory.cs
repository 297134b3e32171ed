/*
 * An empty asset type that can be created from the editor's asset menu.
 */
using UnityEngine;

namespace TALLELIX.UIModule.KeyboardSystem
{
	[CreateAssetMenu(fileName = "Keyboard Category", menuName = "TALLELIX/Keyboard Category")]
	public class SO_KeyboardCategory : ScriptableObject
	{
	}
}
