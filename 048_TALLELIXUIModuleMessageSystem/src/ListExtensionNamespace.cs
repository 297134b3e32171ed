namespace TALLELIX.LibrariesExtensions.ListExtension
{
    /// <summary>
    /// The chat imports this namespace; the list helpers it calls are in
    /// UnityGamesToolkit.Runtime.ListExtension (part 031).
    /// </summary>
    public static class ListExtensionNamespace { }
}
