using System;
using CarScannerXamarinForms.Bluetooth2;
using Sounds.FormsPlugin.Abstractions;

namespace CarScannerXamarinForms.PlatformAdapters
{
    /// <summary>
    /// What the shared code asks of the platform; MainActivity registers the Android implementation
    /// in DependencyService.
    /// </summary>
    public interface IPlatformCommonService
    {
        string AppVersion { get; }
        string AppBuild { get; }
        string DeviceID { get; }
        DateTime PlatformNowDateTime { get; }
        ISoundManager SoundManager { get; }

        bool IsVersionEqualsOrHigher(int major, int minor);
        void HideKeyboard();
        void OpenPermissionsSettings();
        string[] GetAvailableSounds();
        void QuitApp();
        IBluetooth2Manager GetNewBluetooth2Manager();
        ICustomInAppManager GetNewInAppManagerInstance();
    }
}
