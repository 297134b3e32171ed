/*
 * An internal contract with one method that applies a layout to the given manager.
 */
namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    internal interface ITournamentLayoutStrategy
    {
        void ApplyLayout(Mn_TournamentManager mgr);
    }
}
