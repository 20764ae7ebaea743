namespace CarScannerXamarinForms.OBD2
{
    public class OBDRequest
    {
        public OBDRequest(string command)
        {
            Command = command;
        }

        /// <summary>
        /// What is sent to the adapter.
        /// </summary>
        public string Command { get; }
    }
}
