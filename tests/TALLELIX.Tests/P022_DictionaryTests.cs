/*
 * Tests S_Dictionary, a serializable dictionary that keeps its pairs in a list. It checks the log
 * output of the example component, indexer reads and writes, and the extension methods that change
 * an asset's dictionary in place.
 */
using System.Collections.Generic;
using TALLELIX.Data.DictionarySystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P022_DictionaryTests : EngineTest
    {
        [Fact]
        public void Example_AddsLooksUpRemovesAndClears()
        {
            var example = Host.Add<SerializableDictionaryExample>();
            // LogCapture collects log text while the example runs its first step; the using
            // declaration disposes it when the test ends.
            using var log = new LogCapture();
            example.gameObject.SetActive(true);
            EngineLoop.Step();
            foreach (var line in new[] { "Keys: Player1, Player2, Player3", "Values: 100, 200, 150", "Player1 Score: 100",
                "Player with score 200: Player2", "Has Player1: True", "Has Score 200: False", "Dictionary is empty: True" })
                Assert.Contains(line, log.Text);
        }

        [Fact]
        public void Indexer_ReadsUpdatesAppends_AndThrowsOnMissingKey()
        {
            var d = new S_Dictionary<string, int>();
            d["a"] = 1;
            d["b"] = 2;
            // Assigning to an existing key replaces its value rather than appending, so the list
            // holds two pairs, not three.
            d["a"] = 3;
            Assert.Equal(3, d["a"]);
            Assert.Equal(2, d.list.Count);
            Assert.Throws<KeyNotFoundException>(() => d["c"]);
        }

        [Fact]
        public void AssetExtensions_ChangeTheCallersDictionary()
        {
            var asset = ScriptableObject.CreateInstance<SO_ExampleDictionary>();
            asset.sDictionary.Add("a", 1);
            asset.sDictionary.Add(new BiType<string, int>("b", 2));
            Assert.Equal(new Dictionary<string, int> { ["a"] = 1, ["b"] = 2 }, asset.sDictionary.ToDictionary());
            Assert.Equal(new[] { "a", "b" }, new Dictionary<string, int> { ["a"] = 1, ["b"] = 2 }.ToS_Dictionary().Keys());
            Assert.True(asset.sDictionary.HasElement("b", 2) && asset.sDictionary.ContainsValue(2));
            Assert.False(asset.sDictionary.HasElement("b", 1));
            // Unlike the indexer, GetValue on a missing key returns the default value, 0, instead
            // of throwing.
            Assert.Equal(0, asset.sDictionary.GetValue("z"));

            // ClearValues resets every value to default and keeps the keys; ClearKeys then nulls
            // the keys, leaving two (null, 0) pairs.
            asset.sDictionary.ClearValues();
            Assert.Equal(new[] { 0, 0 }, asset.sDictionary.Values());
            Assert.Equal(new[] { "a", "b" }, asset.sDictionary.Keys());
            asset.sDictionary.ClearKeys();
            Assert.Equal(new string[] { null, null }, asset.sDictionary.Keys());

            // The two pairs are now identical, and RemoveElement removes only one of them.
            asset.sDictionary.RemoveElement(null, 0);
            Assert.Single(asset.sDictionary.list);
            asset.sDictionary.Clear();
            Assert.False(asset.sDictionary.ContainsKey(null));
        }
    }
}
