using System.Collections.Generic;
using CarScannerXamarinForms.OBD2.PIDS;
using CarScannerXamarinForms.Settings;
using CarScannerXamarinForms.Settings.Storage;

namespace CarScannerXamarinForms.ViewModels
{
    /// <summary>
    /// A profile file: a name and its custom PIDs, as JSON in the app's folder.
    /// </summary>
    public class CustomPIDProfile
    {
        public string Name { get; set; }

        public List<CustomPID> PidCollection { get; set; } = new List<CustomPID>();
    }

    public class CustomPIDViewModel
    {
        /// <summary>
        /// Profile files in the app's folder end with it.
        /// </summary>
        public const string ProfileExtension = ".profile";

        public static CustomPIDProfile CurrentProfile { get; private set; } = Read(SharedSettings.Current.CustomPIDProfile);

        /// <summary>
        /// Reads a profile file; no file name gives the built-in generic profile, which has no custom PIDs.
        /// </summary>
        public static CustomPIDProfile Read(string fileName)
        {
            var profile = new CustomPIDProfile { Name = Translate.GetString("profile_Generic") };
            if (!string.IsNullOrEmpty(fileName))
                JsonFileStorage.Load(fileName, profile);
            return profile;
        }

        /// <summary>
        /// Makes the profile the one in use and puts its custom PIDs in the PID list.
        /// </summary>
        public static void LoadProfile(string fileName)
        {
            SharedSettings.Current.CustomPIDProfile = fileName;
            CurrentProfile = Read(fileName);
            LiveDataPIDModel.ReloadPIDCollection();
        }
    }
}
