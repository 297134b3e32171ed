namespace TALLELIX.AudioLogic
{
    /// <summary>
    /// The tris managers import this namespace and use nothing from it yet.
    /// </summary>
    public static class AudioLogicLibrary { }
}
