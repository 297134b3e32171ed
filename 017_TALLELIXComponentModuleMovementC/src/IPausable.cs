namespace TALLELIX.GameplaySystems.PauseSystem
{
    /// <summary>
    /// Implemented by what a pause stops and a resume restarts.
    /// </summary>
    public interface IPausable
    {
        void OnPause();
        void OnResume();
    }
}
