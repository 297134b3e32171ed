namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    [System.Serializable]
    public struct S_TournamentMatchCommand
    {
        /// <summary>
        /// Round and match indices together locate one match in the bracket.
        /// </summary>
        public int roundIndex;
        public int matchIndex;

        // Set winner by isA flag (true=A, false=B), winnerName optional
        public bool winnerIsA;
        public string winnerName; // optional
    }
}
