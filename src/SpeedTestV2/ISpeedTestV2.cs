/*
 * A speed-test contract that raises property-change notifications and accepts speed updates.
 */
using System.ComponentModel;


namespace CarScannerXamarinForms.SpeedTestV2
{
    public interface ISpeedTestV2 : SpeedTest.ISpeedTestBase, System.ComponentModel.INotifyPropertyChanged
    {
        void SpeedChanged(double speed);
    }


}
