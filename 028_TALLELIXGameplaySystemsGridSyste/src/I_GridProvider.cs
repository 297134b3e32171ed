using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.GameplaySystems.GridSystem
{
    /// <summary>
    /// A grid of tiles that Mn_GridMap can turn into a graph.
    /// </summary>
    public interface I_GridProvider
    {
        E_TileShape Shape { get; }

        bool TryGetTile(S_GridIndex index, out Mn_GridTile tile);

        List<Mn_GridTile> GetAllTiles();

        Vector3 GetWorldPosition(S_GridIndex index);
    }
}
