namespace CarScannerXamarinForms.Droid
{
    public static class DeviceID
    {
        /// <summary>
        /// The device's serial number.
        /// </summary>
        public static string GetSerialField()
        {
            return Android.OS.Build.Serial;
        }
    }
}
