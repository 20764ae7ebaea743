namespace CarScannerXamarinForms.OBD2.PIDS
{
    /// <summary>
    /// A value the car reports, and the OBD request that reads it.
    /// </summary>
    public interface IPID
    {
        int Id { get; }
        string Name { get; }
        string ShortName { get; }
        double Minimum { get; }
        double Maximum { get; }
        bool HasAnnotation { get; }
        string GetAnnotation();

        /// <summary>
        /// Null for an entry that reads nothing, such as PID.Empty.
        /// </summary>
        OBDRequest Request { get; }
    }
}
