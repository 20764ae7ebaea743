using System.IO;
using CarScannerXamarinForms.Common;
using Newtonsoft.Json;

namespace CarScannerXamarinForms.Settings.Storage
{
    /// <summary>
    /// Keeps an object's public properties as a JSON file in the app's folder.
    /// </summary>
    public static class JsonFileStorage
    {
        static readonly object sync = new object();

        /// <summary>
        /// Fills the target from the file; a missing file leaves it as it is.
        /// </summary>
        public static void Load(string fileName, object target)
        {
            string path = FileSystemHelper.GetLocalFilePath(fileName);
            if (File.Exists(path))
                JsonConvert.PopulateObject(File.ReadAllText(path), target);
        }

        public static void Save(string fileName, object source)
        {
            lock (sync)
                File.WriteAllText(FileSystemHelper.GetLocalFilePath(fileName), JsonConvert.SerializeObject(source, Formatting.Indented));
        }
    }
}
