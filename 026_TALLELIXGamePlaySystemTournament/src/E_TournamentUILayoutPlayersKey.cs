namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    public enum E_TournamentUILayoutPlayersKey
    {
        /// <summary>
        /// PlayersCount may be smaller than BracketSize, for example 5 entrants in 8.
        /// </summary>
        PlayersCount,    // actual entrants in this bracket
        BracketSize      // total bracket size: 2, 4, 8, 16, 32, ...
    }
}
