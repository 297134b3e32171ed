/*
 * Holds one serialized multi-language string with no runtime logic.
 */
using UnityEngine;

namespace TALLELIX.GameplaySystems.LanguageSystem
{
    public class Mn_LanguageText : MonoBehaviour
    {
        [SerializeField] private S_LanguageString text;
    }
}
