namespace TALLELIX.GameplaySystems.GridSystem
{
    /// <summary>
    /// Tile layout of a grid: square rows and columns, odd-r offset hexagons, or pentagons (square
    /// placement with one diagonal neighbour).
    /// </summary>
    public enum E_TileShape
    {
        Square,
        Hexagon,
        Pentagon
    }
}
