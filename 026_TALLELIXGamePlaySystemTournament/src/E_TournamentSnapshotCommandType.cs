/*
 * Two snapshot command kinds; DeclareWinner is value zero and the default.
 */
namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    public enum E_TournamentSnapshotCommandType {
        DeclareWinner,
        ClearResult
    }
}
