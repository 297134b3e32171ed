namespace TALLELIX.Data.SaveSystem
{
    /// <summary>
    /// An object whose state the save system can read, write back and compare with a saved copy.
    /// </summary>
    public interface IAutoSaveObject
    {
        /// <summary>A copy of the state to save.</summary>
        object GetCurrentData();

        /// <summary>Writes the current state through the save system.</summary>
        void SaveData();

        /// <summary>Reads the saved state and applies it.</summary>
        void LoadData();

        /// <summary>True when the current state differs from the given saved copy.</summary>
        bool HasChanged(object other);
    }
}
