/*
 * Tests RandomicList<string>, whose element weights are kept summing to 100. Add, Remove and
 * UpdatePercentage should rescale the other weights in proportion, bad indices should throw
 * IndexOutOfRangeException, and GetRandomElement should draw by weight.
 */
using System;
using System.Linq;
using TALLELIX.UtilitySystems.RandomicListElementsSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P067_RandomicListTests : EngineTest
    {
        static float[] Weights(RandomicList<string> list) => list.Elements.Select(e => e.percentage).ToArray();

        static void AssertWeights(float[] expected, RandomicList<string> list)
        {
            Assert.Equal(expected.Length, list.Elements.Count);
            // Three decimal places allow for float rounding after scaling by thirds.
            for (int i = 0; i < expected.Length; i++) Assert.Equal(expected[i], list.Elements[i].percentage, 3);
            Assert.Equal(100f, list.GetTotalPercentage(), 3);
        }

        [Fact]
        public void AddUpdateRemove_KeepTheTotalAt100_Proportionally()
        {
            var example = Host.Add<Mn_PercentageListExample>();
            example.gameObject.SetActive(true);
            var list = example.strings;
            list.Add("a");
            list.Add("b");
            AssertWeights(new[] { 50f, 50f }, list);
            // Setting index 0 to 80 leaves 20 for the only other element.
            list.UpdatePercentage(0, 80f);
            AssertWeights(new[] { 80f, 20f }, list);
            list.Add("c");
            // The new element takes 100/3, and the older weights are scaled by 2/3, giving 53.333
            // and 13.333.
            AssertWeights(new[] { 80f * 2 / 3, 20f * 2 / 3, 100f / 3 }, list);

            var before = Weights(list);
            list.Remove("b");
            // The remaining weights, 53.333 and 33.333, sum to 86.667 and are scaled by 100/86.667
            // back to 100.
            float left = before[0] + before[2];
            AssertWeights(new[] { before[0] * 100f / left, before[2] * 100f / left }, list);
            // Removing a value that is not in the list changes nothing.
            list.Remove("zz");
            Assert.Equal(2, list.Elements.Count);
            // Syncing is expected to give every element an equal share.
            list.SyncAllPercentages();
            AssertWeights(new[] { 50f, 50f }, list);
        }

        [Fact]
        public void BadIndex_Throws()
        {
            var list = new RandomicList<string>();
            list.Add("a");
            Assert.Throws<IndexOutOfRangeException>(() => list.Remove(1));
            Assert.Throws<IndexOutOfRangeException>(() => list.UpdatePercentage(-1, 10f));
        }

        [Fact]
        public void RandomElement_FollowsTheWeights()
        {
            var list = new RandomicList<string>();
            list.Add("a"); list.Add("b"); list.Add("c");
            // Setting b to 0 leaves 50 each for a and c, and setting c to 75 then leaves a with
            // 25.
            list.UpdatePercentage(1, 0f);
            list.UpdatePercentage(2, 75f);
            // The fixed seed makes the 2000 draws repeatable; c at 75% should land near 1500,
            // within 100.
            UnityEngine.Random.InitState(11);
            var draws = Enumerable.Range(0, 2000).Select(_ => list.GetRandomElement()).ToList();
            Assert.DoesNotContain("b", draws);
            Assert.InRange(draws.Count(d => d == "c"), 1400, 1600);
        }
    }
}
