/*
 * Names two seeding modes; Ordered is value zero, so it is the default.
 */
namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    public enum E_TournamentSeedingMode {
        Ordered,
        Random
    }
}
