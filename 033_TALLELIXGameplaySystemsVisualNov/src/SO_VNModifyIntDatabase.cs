/*
 * A database asset of modify-int block entries, built on the generic simple database and created
 * from the asset menu, which only keeps its element list from being null.
 */
using UnityEngine;
using System.Collections.Generic;
using TALLELIX.Data.DatabaseSystem;
namespace TALLELIX.GameplaySystems.VisualNovel
{
    [CreateAssetMenu(menuName = "TALLELIX/Visual Novel/DB/Modify Int Blocks", fileName = "SO_VNModifyIntDatabase")]
    public sealed class SO_VNModifyIntDatabase : SO_SimpleDatabase<S_VNModifyIntBlock>
    {
        /// <summary>
        /// Both OnEnable and OnValidate repeat the guard, so the list is set on load and again
        /// after inspector edits.
        /// </summary>
        void OnEnable()
        {
            if (elements == null) elements = new List<DatabaseElement<S_VNModifyIntBlock>>();
        }
        void OnValidate()
        {
            if (elements == null) elements = new List<DatabaseElement<S_VNModifyIntBlock>>();
        }
    }
}
