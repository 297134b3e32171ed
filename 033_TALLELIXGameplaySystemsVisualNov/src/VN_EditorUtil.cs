#if UNITY_EDITOR
using System;
using UnityEditor;
using UnityEngine;

namespace TALLELIX.GameplaySystems.VisualNovel
{
    public static class VN_EditorUtil
    {
        public static string GenerateUniqueId(string prefix, Func<string, bool> existsPredicate)
        {
            if (existsPredicate == null) return $"{prefix}_001";
            for (int i = 1; i < 999999; i++)
            {
                var id = $"{prefix}_{i:000}";
                if (!existsPredicate(id)) return id;
            }
            return $"{prefix}_{GuidPart()}";
        }

        private static string GuidPart()
        {
            return System.Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
#endif
