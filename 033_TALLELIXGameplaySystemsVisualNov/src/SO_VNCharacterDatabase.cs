/*
 * A database asset of character entries, built on the generic simple database and created from the
 * asset menu, which only keeps its element list from being null.
 */
using UnityEngine;
using System.Collections.Generic;
using TALLELIX.Data.DatabaseSystem;
namespace TALLELIX.GameplaySystems.VisualNovel
{
    [CreateAssetMenu(menuName = "TALLELIX/Visual Novel/DB/Characters", fileName = "SO_VNCharacterDatabase")]
    public sealed class SO_VNCharacterDatabase : SO_SimpleDatabase<S_VNCharacter>
    {
        /// <summary>
        /// Both OnEnable and OnValidate repeat the guard, so the list is set on load and again
        /// after inspector edits.
        /// </summary>
        void OnEnable()
        {
            if (elements == null) elements = new List<DatabaseElement<S_VNCharacter>>();
        }
        void OnValidate()
        {
            if (elements == null) elements = new List<DatabaseElement<S_VNCharacter>>();
        }
    }
}
