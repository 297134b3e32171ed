namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    /// <summary>
    /// Only one connector style exists, so every bracket draws with Squared.
    /// </summary>
    public enum E_TournamentConnectorStyle {
        Squared
    }
}
