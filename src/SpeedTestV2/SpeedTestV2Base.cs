/*
 * Times an acceleration run from StartSpeed to EndSpeed with a small state machine driven by speed
 * samples passed to SpeedChanged. While waiting, a sample at or below StartSpeed arms
 * BeforeStartFlag and restarts the stopwatch, and the first later sample above StartSpeed switches
 * to Measuring. While measuring, each sample copies the stopwatch into CurrentTime, drops back to
 * waiting if speed falls to StartSpeed or below, and finishes once EndSpeed is reached. Assigning
 * CurrentTime reformats Value, and change notifications are posted to the main thread. Start must
 * be called to reset the timer and state before a run.
 */
using CarScannerXamarinForms.OBD2;
using CarScannerXamarinForms.SpeedTest;
using CarScannerXamarinForms.Translation;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using Xamarin.Forms;

namespace CarScannerXamarinForms.SpeedTestV2
{
    class SpeedTestV2Base : ISpeedTestV2
    {
        protected enum TestStates
        {
            StartConditionNotReady,
            Measuring,
            Finished
        }
        public virtual double StartSpeed { get; set; }
        public virtual double EndSpeed { get; set; }

        protected OBDDataReader Reader
        {
            get
            {
                return App.OBDReader;
            }
        }
        /// <summary>
        /// Set only after a sample at or below StartSpeed, so a run that begins while the car is
        /// already above StartSpeed does not start measuring partway through the acceleration.
        /// </summary>
        protected bool BeforeStartFlag;
        protected Stopwatch sw;

        private TimeSpan _CurrentTime;
        /// <summary>
        /// Every assignment re-runs CalculateTextValue, so Value and its notification follow each
        /// change of time.
        /// </summary>
        protected TimeSpan CurrentTime
        {
            get
            {
                return _CurrentTime;
            }
            set
            {
                _CurrentTime = value;
                CalculateTextValue();
            }
        }

        private TestStates _CurrentState = TestStates.StartConditionNotReady;
        /// <summary>
        /// Formats minutes, seconds and milliseconds with hours dropped, e.g. 4.5 seconds gives
        /// "00:04.500".
        /// </summary>
        protected virtual void CalculateTextValue()
        {
            Value = CurrentTime.ToString(@"mm\:ss\.fff", CultureInfo.InvariantCulture);
        }
        protected TestStates CurrentState
        {
            get
            {
                return _CurrentState;
            }
            // IsTestFinished mirrors the Finished state, and only its change notification is
            // raised here, posted to the main thread.
            set
            {
                _CurrentState = value;
                if (value == TestStates.Finished)
                {
                    IsTestFinished = true;
                }
                else
                    IsTestFinished = false;

                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsTestFinished)));
                });
                
            }
        }

        public SpeedTestV2Base()
        {
            sw = new Stopwatch();
        }

        public SpeedTestV2Base(string Name, double StartSpeed, double EndSpeed)
        {
            sw = new Stopwatch();
            this.StartSpeed = StartSpeed;
            this.EndSpeed = EndSpeed;
            this.Name = Name;
            BeforeStartFlag = false;
        }

        /// <summary>
        /// Clears BeforeStartFlag, so a fresh sample at or below StartSpeed is needed before
        /// measuring can begin.
        /// </summary>
        public virtual void Start()
        {
            CurrentTime = TimeSpan.Zero;
            sw.Restart();
            CurrentState = TestStates.StartConditionNotReady;
            BeforeStartFlag = false;
        }

        /// <summary>
        /// Samples that arrive in the Finished state are ignored until Start or Cancel changes the
        /// state.
        /// </summary>
        public void SpeedChanged(double speed)
        {
            switch (CurrentState)
            {
                case TestStates.StartConditionNotReady:
                    OnStartConditionNotReadyCheck(speed);
                    break;
                case TestStates.Measuring:
                    OnMeasuringCheck(speed);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Falling back to StartSpeed or below discards the run but keeps it armed, so crossing
        /// StartSpeed again starts a new measurement immediately.
        /// </summary>
        protected virtual void OnMeasuringCheck(double speed)
        {
            var _speed = speed;
            if (_speed <= StartSpeed)
            {
                this.CurrentState = TestStates.StartConditionNotReady;
                BeforeStartFlag = true;
                sw.Restart();
                CurrentTime = TimeSpan.Zero;
                return;
            }
            // Example with StartSpeed 0 and EndSpeed 100: samples 0, 5, 60, 100 arm the test at 0,
            // switch to Measuring at 5, set the time at 60, and finish at 100 with the time
            // elapsed since the last 0 sample.
            CurrentTime = sw.Elapsed;

            if (_speed >= EndSpeed)
            {
                this.CurrentState = TestStates.Finished;
                sw.Stop();
                OnTestCompleted();
                // Recomputes Value after the stopwatch has stopped, so the displayed text matches
                // the final CurrentTime.
                CalculateTextValue();
            }
        }

        /// <summary>
        /// The stopwatch restarts at every sample at or below StartSpeed, so timing counts from the
        /// last sample at the start speed, not from the first one above it.
        /// </summary>
        protected virtual void OnStartConditionNotReadyCheck(double speed)
        {
            double _speed = speed;
            if (speed <= StartSpeed)
            {
                BeforeStartFlag = true;
                sw.Restart();
                CurrentTime = TimeSpan.Zero;
            }
            if (_speed > StartSpeed && BeforeStartFlag)
            {
                CurrentState = TestStates.Measuring;
                CurrentTime = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Only the state changes; the stopwatch, BeforeStartFlag and Value are left as they are.
        /// </summary>
        public virtual void Cancel()
        {
            CurrentState = TestStates.StartConditionNotReady;
        }

        public event EventHandler TestCompleted;
        /// <summary>
        /// Subscribers are notified before the result is recorded, and any exception from recording
        /// is swallowed so it cannot reach the sample loop.
        /// </summary>
        protected virtual void OnTestCompleted()
        {
            EventHandler handler = TestCompleted;
            handler?.Invoke(this, EventArgs.Empty);

            try
            {
                //Если режим симуляции не активен - то записываем результат
                if (!App.OBDSimulator.IsActive)
                {
                    App.OBDReader.CurrentCarData.Recorder?.Record(this);                    
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts as "00:00.000", the same format CalculateTextValue produces.
        /// </summary>
        private string _Value = TimeSpan.Zero.ToString(@"mm\:ss\.fff", CultureInfo.InvariantCulture);
        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
                NotifyPropertyChanged("Value");
            }
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string PropertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                Device.BeginInvokeOnMainThread(() => {
                    handler(this, new PropertyChangedEventArgs(PropertyName));
                });
            }
        }

        /// <summary>
        /// Set only through the CurrentState setter.
        /// </summary>
        public bool IsTestFinished { get; set; } = false;
    }
}
