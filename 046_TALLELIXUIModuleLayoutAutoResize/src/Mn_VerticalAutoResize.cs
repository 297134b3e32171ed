namespace TALLELIX.UIModule.LayoutAutoResize
{
    /// <summary>
    /// The vertical layout: items stacked top to bottom, height fitted to them.
    /// </summary>
    public class Mn_VerticalAutoResize : Mn_LayoutAutoResize
    {
    }
}
