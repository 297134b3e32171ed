namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    /// <summary>
    /// Only one connector style exists, so every bracket draws with Bracket.
    /// </summary>
    public enum E_TournamentConnectorStyle {
        Bracket
    }
}
