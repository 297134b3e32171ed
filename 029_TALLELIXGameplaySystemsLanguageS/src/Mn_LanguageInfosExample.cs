/*
 * Holds two serialized multi-language strings, `myWorld` and `myPhrase`, that are edited in the
 * Inspector; there is no runtime logic.
 */
using TALLELIX.GameplaySystems.LanguageSystem;
using UnityEngine;

namespace TALLELIX.GameplaySystems.LanguageSystem
{
    public class Mn_LanguageInfosExample : MonoBehaviour
    {
        [SerializeField] private S_LanguageString myWorld;
        [SerializeField] private S_LanguageString myPhrase;
    }
}
