namespace TALLELIX.Data.DatabaseSystem
{
    /// <summary>
    /// Represents a simple database derived from SO_GenericDatabase.
    /// </summary>
    /// <typeparam name="T">The type of elements to be stored in the simple database.</typeparam>
    public abstract partial class SO_SimpleDatabase<T> : SO_GenericDatabase<T>
    {
    }
}
