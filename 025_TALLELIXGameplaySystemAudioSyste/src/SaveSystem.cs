using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace TALLELIX.Data.SaveSystem
{
    /// <summary>
    /// Saves and loads data as JSON files under Application.persistentDataPath. A folder path is
    /// a key: "DefaultPath" is persistentDataPath itself, any other key a folder inside it.
    /// </summary>
    public static class SaveSystem
    {
        private const string DefaultFolderKey = "DefaultPath";

        /// <summary>Writes data as JSON to fileName.json in the folder of folderPath.</summary>
        public static void Save<T>(T data, string fileName, string folderPath = DefaultFolderKey)
        {
            string path = GetFilePath(fileName, folderPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(data, Formatting.Indented));
        }

        /// <summary>Reads fileName.json from the folder of folderPath; default(T) when there is no such file.</summary>
        public static T Load<T>(string fileName, string folderPath = DefaultFolderKey)
        {
            string path = GetFilePath(fileName, folderPath);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default;
        }

        public static bool FileExists(string fileName, string folderPath = DefaultFolderKey)
        {
            return File.Exists(GetFilePath(fileName, folderPath));
        }

        private static string GetFilePath(string fileName, string folderPath)
        {
            string folder = folderPath == DefaultFolderKey
                ? Application.persistentDataPath
                : Path.Combine(Application.persistentDataPath, folderPath);
            return Path.Combine(folder, fileName + ".json");
        }
    }
}
