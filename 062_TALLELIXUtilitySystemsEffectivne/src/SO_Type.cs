/*
 * A ScriptableObject type asset, created from the asset menu, whose dictionary maps other types to
 * float multipliers.
 */
using UnityEngine;
using TALLELIX.Data.DictionarySystem;

namespace TALLELIX.UtilitySystems.EffectivnessSystem
{
    [CreateAssetMenu(fileName = "New Type", menuName = "TALLELIX/Tris/Type")]
    public class SO_Type : SO_Dictionary<SO_Type, float>
    {

    }
}
