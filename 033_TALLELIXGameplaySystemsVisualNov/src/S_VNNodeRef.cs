/*
 * A serializable reference to a node that pairs a block type with a string id; an id that is null,
 * empty or whitespace makes it invalid.
 */
using System;

namespace TALLELIX.GameplaySystems.VisualNovel
{
    [Serializable]
    public struct S_VNNodeRef
    {
        public E_VNBlockType type;
        public string id;

        public bool IsValid => !string.IsNullOrWhiteSpace(id);

        /// <summary>
        /// None carries the Dialogue type, so test IsValid rather than type to detect it.
        /// </summary>
        public static S_VNNodeRef None => new S_VNNodeRef { type = E_VNBlockType.Dialogue, id = string.Empty };

        public override string ToString()
        {
            return $"{type}:{id}";
        }
    }
}
