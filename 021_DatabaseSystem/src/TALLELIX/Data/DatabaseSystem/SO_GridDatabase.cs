namespace TALLELIX.Data.DatabaseSystem
{
    /// <summary>
    /// Represents a grid-based database derived from SO_GenericDatabase.
    /// </summary>
    /// <typeparam name="T">The type of elements to be stored in the grid-based database.</typeparam>
    public abstract partial class SO_GridDatabase<T> : SO_ListDatabase<T>
    {
    }
}
