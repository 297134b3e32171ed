/*
 * Inspector option sets: how parameter values are chosen, and which QR renderer runs.
 */
namespace TALLELIX.UIModule.QrGenerator
{
    #region Enums (serializable-friendly)
    public enum ParamValueMode
    {
        UseEditorValue,
        RandomOnGenerate
    }

    public enum QrRendererMode
    {
        RemotePng,
        LocalZXing,
        RemoteSvg
    }
    #endregion
}
