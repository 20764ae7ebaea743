/*
 * View model for the acceleration test screen: it picks a speed PID, has the OBD reader poll it
 * together with any additional PIDs, converts each reading to display units and passes it to every
 * test in TestCollection. Start subscribes to the speed PID's ValueChanged event, builds a request
 * list that begins with the speed PID's requests, optimizes it and replaces the reader's queue,
 * and then starts each test. Stop unsubscribes and cancels the tests. LoadFromFile fills the
 * collection with default km/h or mph tests when no test data is saved, and SaveToFile stores
 * proxy copies of the tests as JSON in settings.
 */
using CarScannerXamarinForms.Common;
using CarScannerXamarinForms.OBD2;
using CarScannerXamarinForms.OBD2.PIDS;
using CarScannerXamarinForms.Settings;
using CarScannerXamarinForms.SpeedTest;
using CarScannerXamarinForms.ViewModels;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace CarScannerXamarinForms.SpeedTestV2
{
    class SpeedTestViewModelV2 : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the speed PID as its SelectedPID on each Start.
        /// </summary>
        private LiveDataPIDModel speedModel = new LiveDataPIDModel();

        /// <summary>
        /// Resolved once in the constructor, so a change to the speed source setting takes effect
        /// only with a new view model.
        /// </summary>
        private IPIDFloatValue SpeedPID;
        /// <summary>
        /// Their requests are queued after the speed PID's, and their models are rebuilt on every
        /// Start.
        /// </summary>
        public ObservableCollection<IPIDFloatValue> AdditionalPids { get; private set; } = new ObservableCollection<IPIDFloatValue>();
        private List<LiveDataPIDModel> AdditionalModels = new List<LiveDataPIDModel>();

        public ObservableCollection<ISpeedTestV2> TestCollection { get { return _TestCollection; } }
        private ObservableCollection<ISpeedTestV2> _TestCollection = new ObservableCollection<ISpeedTestV2>();

        private string _Speed = "";

        private string _Units = "";

        public SpeedTestViewModelV2()
        {
            Initialize();
        }

        void Initialize()
        {
            SpeedPID = GetSpeedPID();
        }

        /// <summary>
        /// Uses the PID chosen in settings when it is available, and otherwise uses the default
        /// lookup.
        /// </summary>
        private IPIDFloatValue GetSpeedPID()
        {
            //Есть пользовательское(выбранное в настрйоках) PID скорости
            int id = SharedSettings.Current.AccelerationTestSpeedSourcePid;
            IPID speedPID = App.OBDReader.CurrentCarData.FindPIDById(id);

            if (!speedPID.IsAvailable)
            {
                speedPID = GetDefaultSpeedPID();
            }

            return (IPIDFloatValue)speedPID;
        }

        /// <summary>
        /// Fallback order: the PID with the Speed role, then the live-data PID with Id 0xD (the
        /// standard OBD-II vehicle speed PID), then a custom-profile PID with the same name if that
        /// one is unavailable.
        /// </summary>
        private IPIDFloatValue GetDefaultSpeedPID()
        {
            //Дефолтное PID скорости
            IPIDFloatValue SpeedPID = App.OBDReader.CurrentCarData.FindPIDByRole(CarScannerXamarinForms.OBD2.PIDS.Roles.Speed);
            if (SpeedPID == null)
            {
                SpeedPID = App.OBDReader.CurrentCarData.LiveDataPIDs.FirstOrDefault(x => x.Id == 0xD) as IPIDFloatValue;
                if (!SpeedPID.IsAvailable)
                {
                    var speedFormCustomProfile = CustomPIDViewModel.CurrentProfile.PidCollection
                        .FirstOrDefault(x => x.Name == SpeedPID.Name);
                    if (speedFormCustomProfile != null)
                    {
                        SpeedPID = speedFormCustomProfile;
                    }
                }
            }

            return SpeedPID;
        }

        public string Speed
        {
            get
            {
                return _Speed;
            }
            set
            {
                _Speed = value;
                NotifyPropertyChanged("Speed");
            }
        }
        public string Units
        {
            get
            {
                return _Units;
            }
            set
            {
                this._Units = value;
                NotifyPropertyChanged("Units");
            }
        }

        /// <summary>
        /// Speed is reset even when no speed PID was found, but in that case no requests are queued
        /// and no test is started.
        /// </summary>
        public void Start()
        {
            Speed = "0";
            if (SpeedPID == null)
                return;
            //Подписываемся на выбранное PID скорости спидометра
            SpeedPID.ValueChanged -= SpeedTestViewModel_ValueChanged;
            // Together with the removal just above, this keeps repeated Starts from subscribing
            // the handler twice, which would feed every sample to the tests twice.
            SpeedPID.ValueChanged += SpeedTestViewModel_ValueChanged;
            // The caption comes from the same units that the value handler converts readings from,
            // so the label and the numbers stay consistent.
            Units = UnitsHelper.GetCaption(SpeedPID.Units);

            speedModel.SelectedPID = SpeedPID;

            //Получить запросы для PID скорости
            List<OBDRequest> requests = new List<OBDRequest>();
            //Вначале выбранный
            foreach (var model in AdditionalModels)
            {
                // Models left from an earlier Start are unsubscribed and dropped before the list
                // is rebuilt, so repeated Starts do not accumulate them.
                model.Unsubscribe();
            }
            AdditionalModels.Clear();
            // The speed PID's requests are added first, ahead of any additional PIDs.
            LiveDataPIDModel.GetRequests(SpeedPID, requests);
            foreach (var PID in AdditionalPids)
            {
                LiveDataPIDModel model = new LiveDataPIDModel();
                model.SelectedPID = PID;
                AdditionalModels.Add(model);

                LiveDataPIDModel.GetRequests(PID, requests);
            }

            //зоптимизировать 
            var optimized = OBDRequestQueueOptimizer.Optimize(requests);

            //Установить в устройство очередь запросов для PID скорости
            App.OBDReader.ReplaceQueue(optimized);

            // Tests are reset only after the new queue is in place, so they begin waiting for a
            // low-speed sample from the fresh polling.
            foreach (ISpeedTestV2 test in TestCollection)
            {
                test.Start();
            }
        }

        /// <summary>
        /// Each test goes back to waiting, while the reader's request queue is left as Start set
        /// it.
        /// </summary>
        public void Stop()
        {
            //Отписываемся от выбранного PID 
            SpeedPID.ValueChanged -= SpeedTestViewModel_ValueChanged;

            foreach (ISpeedTestV2 test in TestCollection)
            {
                test.Cancel();
            }
        }

        /// <summary>
        /// Tests receive the converted, unrounded value, so their StartSpeed and EndSpeed are
        /// compared in those units; only the display string is rounded, e.g. 57.456 becomes "57.46"
        /// and 60 becomes "60".
        /// </summary>
        private void SpeedTestViewModel_ValueChanged(object sender, PID e)
        {
            var _SpeedPID = e as IPIDFloatValue;
            double value = UnitsHelper.GetValue(_SpeedPID.Value, _SpeedPID.Units);
            Speed = value.ToString("0.##", CultureInfo.InvariantCulture);
            foreach (ISpeedTestV2 test in TestCollection)
            {
                test.SpeedChanged(value);
            }
        }

        /// <summary>
        /// Raised on the main thread so that bound views can update from the PID callback.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string PropertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    handler(this, new PropertyChangedEventArgs(PropertyName));
                });
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Default tests are built only when SpeedTestDB is null; otherwise the collection is left
        /// empty. Any exception during building also empties it.
        /// </summary>
        public void LoadFromFile()
        {
            TestCollection.Clear();
            bool loaded = false;
            try
            {
                if (SharedSettings.Current.SpeedTestDB == null)
                {
                    TestCollection.Clear();
                    if (SharedSettings.Current.Use_km)
                    {
                        // Ten km/h tests, each named from the translated caption plus its range,
                        // with start and end speeds matching that name.
                        TestCollection.Add(new SpeedTestV2Base(Translate.GetString("SpeedTest_AccelerationTime") + " 0-20 km/h", 0, 20));
                        TestCollection.Add(new SpeedTestV2Base(Translate.GetString("SpeedTest_AccelerationTime") + " 0-30 km/h", 0, 30));
                        TestCollection.Add(new SpeedTestV2Base(Translate.GetString("SpeedTest_AccelerationTime") + " 0-40 km/h", 0, 40));
                        TestCollection.Add(new SpeedTestV2Base(Translate.GetString("SpeedTest_AccelerationTime") + " 0-60 km/h", 0, 60));
                        TestCollection.Add(new SpeedTestV2Base(Translate.GetString("SpeedTest_AccelerationTime") + " 0-80 km/h", 0, 80));
                        // This test arms only after speed has been at or below 80, then times the
                        // climb from just above 80 to 120.
                        TestCollection.Add(new SpeedTestV2Base(Translate.GetString("SpeedTest_AccelerationTime") + " 80-120 km/h", 80, 120));
                        TestCollection.Add(new SpeedTestV2Base(Translate.GetString("SpeedTest_AccelerationTime") + " 0-100 km/h", 0, 100));
                        TestCollection.Add(new SpeedTestV2Base(Translate.GetString("SpeedTest_AccelerationTime") + " 0-120 km/h", 0, 120));
                        TestCollection.Add(new SpeedTestV2Base(Translate.GetString("SpeedTest_AccelerationTime") + " 100-200 km/h", 100, 200));
                        TestCollection.Add(new SpeedTestV2Base(Translate.GetString("SpeedTest_AccelerationTime") + " 0-200 km/h", 0, 200));
                    }
                    else
                    {
                        // Five mph tests are built in the same way.
                        TestCollection.Add(new SpeedTestV2Base(Translate.GetString("SpeedTest_AccelerationTime") + " 0-20 mph", 0, 20));
                        TestCollection.Add(new SpeedTestV2Base(Translate.GetString("SpeedTest_AccelerationTime") + " 0-40 mph", 0, 40));
                        TestCollection.Add(new SpeedTestV2Base(Translate.GetString("SpeedTest_AccelerationTime") + " 0-60 mph", 0, 60));
                        TestCollection.Add(new SpeedTestV2Base(Translate.GetString("SpeedTest_AccelerationTime") + " 0-80 mph", 0, 80));
                        TestCollection.Add(new SpeedTestV2Base(Translate.GetString("SpeedTest_AccelerationTime") + " 0-100 mph", 0, 100));
                    }
                }

                loaded = true;
            }
            catch (Exception)
            {

                loaded = false;
            }

            if (!loaded)
            {
                TestCollection.Clear();
            }
        }

        /// <summary>
        /// Proxy copies are serialized rather than the live tests. Once saved, SpeedTestDB is no
        /// longer null, so LoadFromFile stops building the defaults.
        /// </summary>
        public void SaveToFile()
        {
            var proxyList = TestCollection.Select(x => ProxyTest.GetProxyTest(x));

            string data = Json.SerializeObject(proxyList.ToList());
            SharedSettings.Current.SpeedTestDB = data;
        }
    }
}
