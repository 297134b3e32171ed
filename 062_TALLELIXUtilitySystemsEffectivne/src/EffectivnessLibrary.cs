/*
 * Extension method giving an attacker type's effectiveness multiplier against a defender type.
 */
using UnityEngine;
using TALLELIX.Data.DictionarySystem;

namespace TALLELIX.UtilitySystems.EffectivnessSystem
{
    public static class EffectivnessLibrary
    {
        public static float CalculateEffectivnessMultiplier(this SO_Type attackerType, SO_Type defenderType)
        {
            // The defender is the key in the attacker's own sDictionary, so matchups are
            // directional.
            return attackerType.sDictionary.GetValue(defenderType);
        }
    }
}
