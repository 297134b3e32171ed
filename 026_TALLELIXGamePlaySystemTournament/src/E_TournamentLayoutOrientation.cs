/*
 * Lists six layout orientations: four single-direction values and two butterfly variants.
 */
namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    public enum E_TournamentLayoutOrientation {
        HorizontalRight,
        HorizontalLeft,
        VerticalUp,
        VerticalDown,
        ButterflyHorizontal,
        ButterflyVertical
    }
}
