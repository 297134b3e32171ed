using System;

namespace TALLELIX.API.DropboxAPISystem
{
    public static class DropboxPath
    {
        // ---------- Absolute⇄Relativ & Normalisierung ----------

        /// <summary>
        /// Normalize a Dropbox path: ensure leading "/", forward slashes only, collapse duplicates.
        /// Examples:
        ///  "Projects/Company/Game" -> "/Projects/Company/Game"
        ///  "/Projects//Company/Game/" -> "/Projects/Company/Game"
        /// </summary>
        public static string Normalize(string path)
        {
            // Null, empty or whitespace input becomes the root "/".
            if (string.IsNullOrWhiteSpace(path)) return "/";

            string p = path.Trim().Replace("\\", "/");
            // Optional: remove encoded spaces if someone passed a URI
            p = p.Replace("%20", " ");

            // ensure leading "/"
            if (!p.StartsWith("/")) p = "/" + p.TrimStart('/');

            // collapse duplicate slashes
            while (p.Contains("//")) p = p.Replace("//", "/");

            // remove trailing slash unless root
            if (p.Length > 1 && p.EndsWith("/")) p = p.TrimEnd('/');

            return p;
        }

        /// <summary>
        /// Some Nutzer erwarten eine eigene Funktion nur für Ordner; kein Unterschied außer Namensgebung.
        /// </summary>
        public static string NormalizeFolder(string path) => Normalize(path);

        /// <summary>
        /// Kombiniert einen Basis-Pfad mit einem (optionalen) relativen Pfad.
        /// Beispiel: Combine("/Projects/X/Y/Z", "Assets/Versions") -> "/Projects/X/Y/Z/Assets/Versions"
        /// Wird relativePath mit "/" begonnen, wird er als absoluter Pfad akzeptiert.
        /// </summary>
        public static string Combine(string basePath, string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath)) return Normalize(basePath);
            // A relative path that starts with "/" replaces the base entirely; the base is
            // ignored.
            if (relativePath.StartsWith("/")) return Normalize(relativePath);

            string b = Normalize(basePath);
            // Avoids "//x" when the base is root, though Normalize would collapse it anyway.
            if (b == "/") return Normalize("/" + relativePath);
            return Normalize(b + "/" + relativePath.TrimStart('/'));
        }

        /// <summary>
        /// Erzeugt einen Default-Dateinamen wenn leer (z. B. für Logo/Banner).
        /// </summary>
        public static string EnsureFileName(string name, string fallback)
        {
            return string.IsNullOrWhiteSpace(name) ? fallback : name.Trim();
        }

        public static bool IsAbsolute(string path)
        {
            return !string.IsNullOrEmpty(path) && path.TrimStart().StartsWith("/");
        }
    }
}
