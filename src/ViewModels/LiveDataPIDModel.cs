using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using CarScannerXamarinForms.OBD2;
using CarScannerXamarinForms.OBD2.PIDS;
using CarScannerXamarinForms.Settings;
using Newtonsoft.Json;

namespace CarScannerXamarinForms.ViewModels
{
    /// <summary>
    /// The PID one live-data view shows.
    /// </summary>
    public class LiveDataPIDModel : INotifyPropertyChanged
    {
        static readonly List<PID> StandardPIDs = ReadStandardPIDs();

        static readonly List<System.WeakReference<LiveDataPIDModel>> Models = new List<System.WeakReference<LiveDataPIDModel>>();

        /// <summary>
        /// Every PID that can be selected: PID.Empty, the standard PIDs and the custom PIDs of the
        /// current profile.
        /// </summary>
        public static List<PID> _PIDCollection { get; private set; }

        static LiveDataPIDModel()
        {
            ReloadPIDCollection();
        }

        public static void ReloadPIDCollection()
        {
            _PIDCollection = new List<PID> { PID.Empty }.Concat(StandardPIDs).Concat(CustomPIDViewModel.CurrentProfile.PidCollection).ToList();
        }

        static List<PID> ReadStandardPIDs()
        {
            using (var stream = typeof(PID).Assembly.GetManifestResourceStream("CarScannerXamarinForms.OBD2.PIDS.StandardPIDs.json"))
            using (var reader = new StreamReader(stream))
                return JsonConvert.DeserializeObject<List<PID>>(reader.ReadToEnd());
        }

        public LiveDataPIDModel()
        {
            lock (Models)
                Models.Add(new System.WeakReference<LiveDataPIDModel>(this));
        }

        /// <summary>
        /// Marks each model's selected PID hidden while the trial is over: the ads product is not
        /// purchased and there were more than 15 good connections.
        /// </summary>
        public static void SetShouldHideForSelectedPids()
        {
            bool trialIsOver = !SharedSettings.Current.AdsProductPurchased && SharedSettings.Current.FreePeriodGoodConnections > 15;
            lock (Models)
            {
                foreach (var reference in Models)
                {
                    if (reference.TryGetTarget(out var model))
                        model.ShouldHide = trialIsOver && model.SelectedPID != PID.Empty;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        bool _ShouldHide;
        public bool ShouldHide
        {
            get { return _ShouldHide; }
            private set
            {
                _ShouldHide = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShouldHide)));
            }
        }

        IPID _SelectedPID = PID.Empty;
        public IPID SelectedPID
        {
            get { return _SelectedPID; }
            set
            {
                _SelectedPID = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedPID)));
            }
        }

        public void GetRequests(List<OBDRequest> requests)
        {
            GetRequests(SelectedPID, requests);
        }

        /// <summary>
        /// Adds the request that reads the PID, unless the list holds it already.
        /// </summary>
        public static void GetRequests(IPID pid, List<OBDRequest> requests)
        {
            var request = pid?.Request;
            if (request != null && !requests.Any(x => x.Command == request.Command))
                requests.Add(request);
        }
    }
}
