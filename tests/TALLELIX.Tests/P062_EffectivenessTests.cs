/*
 * Checks that a type's multiplier against a defender comes from the attacker's own dictionary, and
 * that a missing entry gives 0.
 */
using TALLELIX.Data.DictionarySystem;
using TALLELIX.UtilitySystems.EffectivnessSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P062_EffectivenessTests : EngineTest
    {
        [Fact]
        public void Multiplier_ComesFromTheAttackersTable_DefaultZero()
        {
            var fire = ScriptableObject.CreateInstance<SO_Type>();
            var water = ScriptableObject.CreateInstance<SO_Type>();
            var grass = ScriptableObject.CreateInstance<SO_Type>();
            fire.sDictionary.Add(water, 0.5f);
            fire.sDictionary.Add(grass, 2f);
            water.sDictionary.Add(fire, 2f);

            Assert.Equal(0.5f, fire.CalculateEffectivnessMultiplier(water));
            Assert.Equal(2f, fire.CalculateEffectivnessMultiplier(grass));
            Assert.Equal(2f, water.CalculateEffectivnessMultiplier(fire));
            // grass has no entries, so it gets 0 against fire even though fire's table lists grass
            // at 2.
            Assert.Equal(0f, grass.CalculateEffectivnessMultiplier(fire));
        }
    }
}
