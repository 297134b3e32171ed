/*
 * Sealed, memberless PropertyAttribute marker that only tags fields for a property drawer to
 * target.
 */
using UnityEngine;

namespace TALLELIX.UtilitySystems.CopyPasteSystem
{
    public sealed class ReadOnlyInInspectorAttribute : PropertyAttribute
    {
    }
}
