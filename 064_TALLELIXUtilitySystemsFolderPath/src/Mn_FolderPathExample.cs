/*
 * Minimal MonoBehaviour showing the FolderPath attribute on one public string field.
 */
using UnityEngine;

namespace TALLELIX.UtilitySystems.FolderPathSystem
{
    public class Mn_FolderPathExample : MonoBehaviour
    {
        [FolderPath] public string folderPath;
    }
}
