using System.Linq;
using CarScannerXamarinForms.OBD2.PIDS;
using CarScannerXamarinForms.ViewModels;

namespace CarScannerXamarinForms.Dashboard
{
    /// <summary>
    /// One dashboard tile: the PID it shows, its range and its label.
    /// </summary>
    public class DashboardItem
    {
        public int PID_Id { get; set; } = PID.Empty.Id;
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public string CustomName { get; set; }

        public LiveDataPIDModel Model { get; } = new LiveDataPIDModel();

        /// <summary>
        /// Selects the PID with PID_Id in the model; an unknown id selects PID.Empty.
        /// </summary>
        public void Start()
        {
            Model.SelectedPID = LiveDataPIDModel._PIDCollection.FirstOrDefault(x => x.Id == PID_Id) ?? PID.Empty;
        }
    }
}
