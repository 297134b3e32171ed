namespace TALLELIX.Data.DatabaseSystem
{
    /// <summary>
    /// Represents a list-based database derived from SO_GenericDatabase.
    /// </summary>
    /// <typeparam name="T">The type of elements to be stored in the list-based database.</typeparam>
    public abstract partial class SO_ListDatabase<T> : SO_GenericDatabase<T>
    {
    }
}
