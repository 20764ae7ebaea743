/*
 * Builds lists of string-valued vehicle and control-unit identification requests, and holds a
 * collection of models for display. The standard OBD2 requests are added only when the shared OBD2
 * setting is on. The KWP requests are added whatever that setting is.
 */
using CarScannerXamarinForms.OBD2.PIDS;
using CarScannerXamarinForms.Settings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace CarScannerXamarinForms.ViewModels
{
    /// <summary>
    /// Pairs a display name with its value as text.
    /// </summary>
    class InfoItemV2
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    class InfoModelV2
    {
        /// <summary>
        /// Starts empty; the private setter keeps other code from swapping the instance, so
        /// anything bound to it keeps watching the same collection.
        /// </summary>
        public ObservableCollection<InfoModelV2> Items { get; private set; } = new ObservableCollection<InfoModelV2>();

        public async Task LoadInformation()
        {
            // Stays empty when the shared OBD2 setting is off.
            List<IPID> BasList = new List<IPID>();
            if (SharedSettings.Current.UseOBD2)
            {
                BasList.Add(PIDWithStringValue.PID0902_VIN());
                BasList.Add(PIDWithStringValue.PID0904_CalibrationID());
                BasList.Add(PIDWithStringValue.PID0906_CalibrationVerificationNumber());
                BasList.Add(PIDWithStringValue.PID090A_EcuName());
            }
            // Filled whatever the OBD2 setting, so with OBD2 off these ten are the only requests
            // built.
            List<IPID> KwpList = new List<IPID>();
            KwpList.Add(PIDWithStringValue.PID1A90_KWP_VIN());
            KwpList.Add(PIDWithStringValue.PID1A91_KWP_VehicleManufacturerECUHardwareNumber());
            KwpList.Add(PIDWithStringValue.PID1A92_KWP_SystemSupplierECUHardwareNumber());
            KwpList.Add(PIDWithStringValue.PID1A93_KWP_SystemSupplierECUHardwareVersion());
            KwpList.Add(PIDWithStringValue.PID1A94_KWP_SystemSupplierECUSoftwareNumber());
            KwpList.Add(PIDWithStringValue.PID1A95_KWP_SystemSupplierECUSoftwareVersion());
            KwpList.Add(PIDWithStringValue.PID1A96_KWP_ExhaustRegulationOrTypeApprovalNumber());
            KwpList.Add(PIDWithStringValue.PID1A97_KWP_SystemNameOrEngineType());
            KwpList.Add(PIDWithStringValue.PID1A98_KWP_RepairShopCodeOrTesterSerialNumber());
            KwpList.Add(PIDWithStringValue.PID1A99_KWP_ProgrammingDate());
        }
    }
}
