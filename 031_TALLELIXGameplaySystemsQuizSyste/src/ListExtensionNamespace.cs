namespace TALLELIX.LibrariesExtensions.ListExtension
{
    /// <summary>
    /// The chat (048) imports this namespace; the list helpers it calls are in
    /// UnityGamesToolkit.Runtime.ListExtension.
    /// </summary>
    public static class ListExtensionNamespace { }
}
