namespace NationalInstruments.ErrorReporting.Helpers
{
    /// <summary>
    /// Initialize selects the drive before any space query. Results are in bytes.
    /// </summary>
    internal interface IDiskSpaceInfo
    {
        /// <summary>
        /// Initialize with a drive.
        /// </summary>
        void Initialize(string driveName);

        /// <summary>
        /// Get the available space in a drive in bytes.
        /// </summary>
        long GetAvailableSpaceInBytes();
    }
}
