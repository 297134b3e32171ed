/*
 * A database asset of set-flag block entries, built on the generic simple database and created
 * from the asset menu, which only keeps its element list from being null.
 */
using UnityEngine;
using System.Collections.Generic;
using TALLELIX.Data.DatabaseSystem;
namespace TALLELIX.GameplaySystems.VisualNovel
{
    [CreateAssetMenu(menuName = "TALLELIX/Visual Novel/DB/Set Flag Blocks", fileName = "SO_VNSetFlagDatabase")]
    public sealed class SO_VNSetFlagDatabase : SO_SimpleDatabase<S_VNSetFlagBlock>
    {
        /// <summary>
        /// Both OnEnable and OnValidate repeat the guard, so the list is set on load and again
        /// after inspector edits.
        /// </summary>
        void OnEnable()
        {
            if (elements == null) elements = new List<DatabaseElement<S_VNSetFlagBlock>>();
        }
        void OnValidate()
        {
            if (elements == null) elements = new List<DatabaseElement<S_VNSetFlagBlock>>();
        }
    }
}
