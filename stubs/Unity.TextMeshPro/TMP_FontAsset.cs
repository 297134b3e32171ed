// Stand-in of TextMeshPro: TMP_FontAsset as a plain asset (no glyphs).
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }
}
