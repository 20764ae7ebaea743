/*
 * Resolves where the app keeps its own files. LocalStoragePath asks the runtime for the local
 * application-data folder and creates it when absent. GetLocalFilePath joins a file name onto that
 * folder.
 */
using System;
using System.IO;

namespace CarScannerXamarinForms.Common
{
    public static class FileSystemHelper
    {
        /// <summary>
        /// The app's private folder, created if missing.
        /// </summary>
        public static string LocalStoragePath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create); }
        }

        public static string GetLocalFilePath(string name)
        {
            return Path.Combine(LocalStoragePath, name);
        }
    }
}
