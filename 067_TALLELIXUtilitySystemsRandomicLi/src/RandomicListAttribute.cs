using UnityEngine;
using System;

namespace TALLELIX.UtilitySystems.RandomicListElementsSystem
{
    /// <summary>
    /// Fields only, once per field. Its presence selects the custom inspector drawer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class RandomicListAttribute : PropertyAttribute
    {
        // Empty attribute, as it will only serve to trigger the custom drawing
    }
}
