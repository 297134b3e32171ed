/*
 * Memberless PropertyAttribute marker, so a Unity property drawer can target the fields it tags.
 */
using UnityEngine;

namespace TALLELIX.UtilitySystems.CopyPasteSystem
{
    public class CopyPasteAttribute : PropertyAttribute
    {
    }
}
