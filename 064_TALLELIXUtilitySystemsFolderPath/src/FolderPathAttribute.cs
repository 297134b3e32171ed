/*
 * Memberless Unity PropertyAttribute, applied here to folder-path string fields.
 */
using UnityEngine;

namespace TALLELIX.UtilitySystems.FolderPathSystem
{
    public class FolderPathAttribute : PropertyAttribute
    {
    }
}
