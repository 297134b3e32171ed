/*
 * A database asset of chapter entries, built on the generic simple database and created from the
 * asset menu, which swaps a null element list for an empty one.
 */
using UnityEngine;
using System.Collections.Generic;
using TALLELIX.Data.DatabaseSystem;
namespace TALLELIX.GameplaySystems.VisualNovel
{
    [CreateAssetMenu(menuName = "TALLELIX/Visual Novel/DB/Chapters", fileName = "SO_VNChapterDatabase")]
    public sealed class SO_VNChapterDatabase : SO_SimpleDatabase<S_VNChapter>
    {
        /// <summary>
        /// Both OnEnable and OnValidate repeat the guard, so the list is set on load and again
        /// after inspector edits.
        /// </summary>
        void OnEnable()
        {
            if (elements == null) elements = new List<DatabaseElement<S_VNChapter>>();
        }
        void OnValidate()
        {
            if (elements == null) elements = new List<DatabaseElement<S_VNChapter>>();
        }
    }
}
