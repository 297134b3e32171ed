/*
 * Three slot states; Default is zero, so an unset field reads Default.
 */
namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    public enum E_TournamentSlotState {
        Default,
        Passed,        // Passed
        NotPassed      // Not passed
    }
}
