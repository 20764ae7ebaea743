namespace CarScannerXamarinForms.OBD2.PIDS
{
    /// <summary>
    /// A PID as the standard table (StandardPIDs.json) and the profile files hold it.
    /// </summary>
    public class PID : IPID
    {
        /// <summary>
        /// The "none" entry: selecting it reads nothing.
        /// </summary>
        public static readonly PID Empty = new PID { Name = Translate.GetString("pid_NotSelected") };

        public int Id { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public double Minimum { get; set; }
        public double Maximum { get; set; }

        /// <summary>
        /// The request sent to the adapter, for example "010C" for mode 01, PID 0C.
        /// </summary>
        public string Command { get; set; }

        public string Annotation { get; set; }

        public bool HasAnnotation => !string.IsNullOrEmpty(Annotation);

        public string GetAnnotation()
        {
            return Annotation;
        }

        public OBDRequest Request => string.IsNullOrEmpty(Command) ? null : new OBDRequest(Command);
    }

    /// <summary>
    /// A PID of the current profile. An action PID sends a command (a dashboard button) instead of
    /// reading a value.
    /// </summary>
    public class CustomPID : PID
    {
        public bool IsAction { get; set; }
    }
}
