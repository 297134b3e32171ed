/*
 * Checks by reflection that every public instance field of the copy-paste example has a
 * CopyPasteAttribute that is a PropertyAttribute, as Unity needs for a property drawer, and that
 * only exampleString is also read-only in the inspector.
 */
using System.Linq;
using System.Reflection;
using TALLELIX.UtilitySystems.CopyPasteSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P061_CopyPasteTests : EngineTest
    {
        [Fact]
        public void ExampleFields_CarryTheMarkersTheDrawersLookFor()
        {
            var fields = typeof(Mn_CopyPasteExample).GetFields(BindingFlags.Instance | BindingFlags.Public);
            Assert.All(fields, f => Assert.IsAssignableFrom<PropertyAttribute>(f.GetCustomAttribute<CopyPasteAttribute>()));
            Assert.Equal(new[] { "exampleString" },
                fields.Where(f => f.GetCustomAttribute<ReadOnlyInInspectorAttribute>() is PropertyAttribute).Select(f => f.Name));
        }
    }
}
