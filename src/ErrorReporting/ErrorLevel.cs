namespace NationalInstruments.ErrorReporting
{
    /// <summary>
    /// Order matters: DumpGenerationHelper compares levels with &lt;=, so only Fatal, the last
    /// value, leads to a dump.
    /// </summary>
    public enum ErrorLevel
    {
        /// <summary>
        /// Used for tracing debugging messages.
        /// </summary>
        Debug,
        /// <summary>
        /// Used to send information messages.
        /// </summary>
        Info,
        /// <summary>
        /// Used to send warning messages.
        /// </summary>
        Warning,
        /// <summary>
        /// Used to send error messages.
        /// </summary>
        Error,
        /// <summary>
        /// Used to send fatal error messages.
        /// </summary>
        Fatal
    }
}
