/*
 * Runs each example database asset through one shared routine covering add, lookup, modify, random
 * draw, delete and clear, including the calls that must be refused. Random draws are seeded with
 * Random.InitState, so draw counts repeat from run to run. The weighted asset is also checked for
 * how often a heavier element is drawn.
 */
using System.Collections.Generic;
using TALLELIX.Data.DatabaseSystem;
using TALLELIX.UtilitySystems.RandomicListElementsSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P021_DatabaseTests : EngineTest
    {
        /// <summary>Add, get by id, get all, modify, random element, delete and clear, with the refused cases.</summary>
        static void UseDatabase<T>(SO_GenericDatabase<T> db, T a, T b)
        {
            // A fixed seed makes the 50 draws below repeat exactly, so the check that both ids
            // appear cannot fail by chance.
            UnityEngine.Random.InitState(7);
            db.AddElement("a", a);
            db.AddElement("b", b);
            // A duplicate id is refused, and modifying or deleting an unknown id changes nothing;
            // the order and value asserts below confirm this.
            db.AddElement("a", b);
            db.ModifyElement("missing", a);
            db.DeleteElement("missing");
            Assert.Equal(new[] { "a", "b" }, db.GetElements().ConvertAll(e => e.Getid()));
            Assert.Equal(a, db.GetElement("a").Item2.GetInfo());

            db.ModifyElement("a", b);
            Assert.Equal(b, db.GetElement("a").Item2.GetInfo());
            var drawn = new HashSet<string>();
            for (int i = 0; i < 50; i++) drawn.Add(db.GetRandomElement().Getid());
            Assert.Equal(new HashSet<string> { "a", "b" }, drawn);

            db.DeleteElement("a");
            Assert.False(db.GetElement("a").Item1);
            Assert.Null(db.GetElement("a").Item2);
            // With "a" deleted, "b" is the only element left to draw.
            Assert.Equal("b", db.GetRandomElement().Getid());
            db.ClearDatabase();
            Assert.Empty(db.GetElements());
        }

        [Fact]
        public void SimpleDatabase_ExampleAsset()
        {
            UseDatabase(ScriptableObject.CreateInstance<SO_ExampleSimpleDatabase>(),
                new MyStruct { name = "Ann", age = 30 }, new MyStruct { name = "Bob", age = 40 });
        }

        [Fact]
        public void ListAndGridDatabases_ExampleAssets_EmptyDrawsNull()
        {
            var db = ScriptableObject.CreateInstance<SO_IntListDatabase>();
            UseDatabase(db, 1, 2);
            // After ClearDatabase inside UseDatabase, a random draw from the empty database gives
            // null.
            Assert.Null(db.GetRandomElement());
            UseDatabase(ScriptableObject.CreateInstance<SO_IntGridDatabase>(), 3, 4);
        }

        [Fact]
        public void RandomicDatabase_ExampleAsset_DrawsByWeight()
        {
            var db = ScriptableObject.CreateInstance<SO_ExampleRandomicDatabase>();
            UseDatabase(db, new MyStruct { name = "Ann" }, new MyStruct { name = "Bob" });
            Assert.Null(db.GetRandomElement());

            db.AddElement("rare", default);
            db.AddElement("common", default);
            // Sets the weight of index 1, "common", to 90. With seed 3, 1000 draws are expected to
            // give 860 to 940 commons, which is about 90 percent.
            db.Get<RandomicList<DatabaseElement<MyStruct>>>("elements").UpdatePercentage(1, 90f);
            UnityEngine.Random.InitState(3);
            int common = 0;
            for (int i = 0; i < 1000; i++) if (db.GetRandomElement().Getid() == "common") common++;
            Assert.InRange(common, 860, 940);
        }
    }
}
