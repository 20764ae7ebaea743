/*
 * Keeps every app setting in one lazily created instance, read from SharedSettings.json in the
 * app's folder on the first read of Current. Each setter goes through Set, which stores the value,
 * raises PropertyChanged and writes the whole object back to the file. During the load the loading
 * flag stops Set from raising events or saving. Field initialisers supply the defaults before the
 * file is read.
 */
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

        /// <summary>
        /// Lazy builds the instance once, on the first read of Current. With its default
        /// thread-safety mode, concurrent first readers still share that one instance.
        /// </summary>
        static readonly Lazy<SharedSettings> current = new Lazy<SharedSettings>(() =>
        {
            // The loading flag is raised before Load, so any setter run during the load neither
            // announces the change nor writes the file again.
            var settings = new SharedSettings { loading = true };
            JsonFileStorage.Load(FileName, settings);
            // Once the flag is cleared, every later change is announced and saved.
            settings.loading = false;
            return settings;
        });

        public static SharedSettings Current => current.Value;

        public event PropertyChangedEventHandler PropertyChanged;

        bool loading;

        /// <summary>
        /// The field is assigned even while loading, and only the event and the save are skipped.
        /// Nothing compares the new value with the old one, so setting DarkTheme to false when it
        /// is already false still raises PropertyChanged and rewrites the file.
        /// </summary>
        void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            if (loading)
                return;
            // Listeners hear of the change before the file is written. CallerMemberName supplies
            // the property's name.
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

        /// <summary>
        /// App reads this at startup to choose between the welcome page and the main page.
        /// </summary>
        bool _FirstConnectionAttempted;
        /// <summary>
        /// Each property below has the same shape: a backing field holding its default and a setter
        /// through Set. So any assignment from anywhere saves the whole file.
        /// </summary>
        public bool FirstConnectionAttempted { get => _FirstConnectionAttempted; set => Set(ref _FirstConnectionAttempted, value); }

        /// <summary>
        /// ConnectionDetector sets this and BluetoothDeviceAddress together when a paired device
        /// answers as an ELM327.
        /// </summary>
        string _BluetoothDeviceName = "";
        public string BluetoothDeviceName { get => _BluetoothDeviceName; set => Set(ref _BluetoothDeviceName, value); }

        string _BluetoothDeviceAddress = "";
        public string BluetoothDeviceAddress { get => _BluetoothDeviceAddress; set => Set(ref _BluetoothDeviceAddress, value); }

        bool _DarkTheme;
        public bool DarkTheme { get => _DarkTheme; set => Set(ref _DarkTheme, value); }

        /// <summary>
        /// 0 dark, 1 light, 2 classic.
        /// </summary>
        int _DashboardTheme;
        public int DashboardTheme { get => _DashboardTheme; set => Set(ref _DashboardTheme, value); }

        decimal _FuelPriceForLitre;
        public decimal FuelPriceForLitre { get => _FuelPriceForLitre; set => Set(ref _FuelPriceForLitre, value); }

        bool _UseLitersForVolume = true;
        public bool UseLitersForVolume { get => _UseLitersForVolume; set => Set(ref _UseLitersForVolume, value); }

        /// <summary>
        /// US gallons, else imperial gallons, where volumes are not in litres.
        /// </summary>
        bool _UseUSGallon = true;
        public bool UseUSGallon { get => _UseUSGallon; set => Set(ref _UseUSGallon, value); }

        /// <summary>
        /// The mass of air for one mass of fuel burnt, 14.7 for petrol.
        /// </summary>
        double _FuelAFRatio = 14.7;
        public double FuelAFRatio { get => _FuelAFRatio; set => Set(ref _FuelAFRatio, value); }

        /// <summary>
        /// In kilograms per litre, 0.745 for petrol.
        /// </summary>
        double _FuelDensity = 0.745;
        /// <summary>
        /// With the defaults, one litre of fuel weighs 745 g and burns with 745 × 14.7 = 10,951.5 g
        /// of air.
        /// </summary>
        public double FuelDensity { get => _FuelDensity; set => Set(ref _FuelDensity, value); }

        bool _AlwaysRecordFuel;
        public bool AlwaysRecordFuel { get => _AlwaysRecordFuel; set => Set(ref _AlwaysRecordFuel, value); }

        PIDSortingModes _PIDSortingMode;
        public PIDSortingModes PIDSortingMode { get => _PIDSortingMode; set => Set(ref _PIDSortingMode, value); }

        /// <summary>
        /// The file name of the profile in use; empty for the built-in generic profile.
        /// </summary>
        string _CustomPIDProfile = "";
        public string CustomPIDProfile { get => _CustomPIDProfile; set => Set(ref _CustomPIDProfile, value); }

        bool _AdsProductPurchased;
        public bool AdsProductPurchased { get => _AdsProductPurchased; set => Set(ref _AdsProductPurchased, value); }

        /// <summary>
        /// The default, DateTime.MinValue, is earlier than any real date.
        /// </summary>
        DateTime _LicenseFinishDate = DateTime.MinValue;
        public DateTime LicenseFinishDate { get => _LicenseFinishDate; set => Set(ref _LicenseFinishDate, value); }

        string _PurchaseOrderId = "";
        public string PurchaseOrderId { get => _PurchaseOrderId; set => Set(ref _PurchaseOrderId, value); }

        string _PurchaseProductId = "";
        public string PurchaseProductId { get => _PurchaseProductId; set => Set(ref _PurchaseProductId, value); }

        string _PurchaseToken = "";
        public string PurchaseToken { get => _PurchaseToken; set => Set(ref _PurchaseToken, value); }

        bool _WhitelistDeviceActivated;
        public bool WhitelistDeviceActivated { get => _WhitelistDeviceActivated; set => Set(ref _WhitelistDeviceActivated, value); }

        /// <summary>
        /// When the licence was last checked with the servers, in ticks.
        /// </summary>
        long _LastTimeLicenceChecked;
        public long LastTimeLicenceChecked { get => _LastTimeLicenceChecked; set => Set(ref _LastTimeLicenceChecked, value); }

        TimeSpan _LicenseCheckPeriod = TimeSpan.FromDays(1);
        /// <summary>
        /// The default of one day is 864,000,000,000 ticks (86,400 s × 10,000,000 ticks per
        /// second), the unit LastTimeLicenceChecked is kept in.
        /// </summary>
        public TimeSpan LicenseCheckPeriod { get => _LicenseCheckPeriod; set => Set(ref _LicenseCheckPeriod, value); }

        bool _PurchaseDebug;
        public bool PurchaseDebug { get => _PurchaseDebug; set => Set(ref _PurchaseDebug, value); }

        bool _GDPR_ShowPersonalyzed;
        public bool GDPR_ShowPersonalyzed { get => _GDPR_ShowPersonalyzed; set => Set(ref _GDPR_ShowPersonalyzed, value); }

        /// <summary>
        /// Good connections counted in the free period; past 15 the trial is over.
        /// </summary>
        int _FreePeriodGoodConnections;
        public int FreePeriodGoodConnections { get => _FreePeriodGoodConnections; set => Set(ref _FreePeriodGoodConnections, value); }

        int _TrialExtentions;
        public int TrialExtentions { get => _TrialExtentions; set => Set(ref _TrialExtentions, value); }

        bool _ShowWhenTrialExpires = true;
        public bool ShowWhenTrialExpires { get => _ShowWhenTrialExpires; set => Set(ref _ShowWhenTrialExpires, value); }

        bool _ShowExperimental;
        public bool ShowExperimental { get => _ShowExperimental; set => Set(ref _ShowExperimental, value); }
    }
}
