namespace TALLELIX.GameplaySystems.GridSystem
{
    /// <summary>
    /// Search used by Mn_GridMap.TryFindPath; both find a cheapest path, A* guided by the grid
    /// distance to the goal.
    /// </summary>
    public enum E_PathAlgorithm
    {
        AStar,
        Dijkstra
    }
}
