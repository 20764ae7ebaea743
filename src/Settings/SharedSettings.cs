using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CarScannerXamarinForms.Settings.Storage;

namespace CarScannerXamarinForms.Settings
{
    /// <summary>
    /// The app's settings, saved in its folder whenever one of them changes.
    /// </summary>
    public class SharedSettings : INotifyPropertyChanged
    {
        const string FileName = "SharedSettings.json";

        static readonly Lazy<SharedSettings> current = new Lazy<SharedSettings>(() =>
        {
            var settings = new SharedSettings { loading = true };
            JsonFileStorage.Load(FileName, settings);
            settings.loading = false;
            return settings;
        });

        public static SharedSettings Current => current.Value;

        public event PropertyChangedEventHandler PropertyChanged;

        bool loading;

        void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            if (loading)
                return;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            JsonFileStorage.Save(FileName, this);
        }

        public enum PIDSortingModes
        {
            None,
            Id,
            NameAsc,
            NameDesc
        }

        bool _FirstConnectionAttempted;
        public bool FirstConnectionAttempted { get => _FirstConnectionAttempted; set => Set(ref _FirstConnectionAttempted, value); }

        PIDSortingModes _PIDSortingMode;
        public PIDSortingModes PIDSortingMode { get => _PIDSortingMode; set => Set(ref _PIDSortingMode, value); }

        /// <summary>
        /// The file name of the profile in use; empty for the built-in generic profile.
        /// </summary>
        string _CustomPIDProfile = "";
        public string CustomPIDProfile { get => _CustomPIDProfile; set => Set(ref _CustomPIDProfile, value); }
    }
}
