namespace TALLELIX.Data.DatabaseSystem
{
    /// <summary>
    /// Represents a randomic database derived from SO_GenericDatabase.
    /// </summary>
    /// <typeparam name="T">The type of elements to be stored in the randomic database.</typeparam>
    public abstract partial class SO_RandomicDatabase<T> : SO_GenericDatabase<T>
    {
    }
}
