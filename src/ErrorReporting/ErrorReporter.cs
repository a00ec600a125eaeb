using System;
using NationalInstruments.UDC.Core.Helpers;

namespace NationalInstruments.ErrorReporting
{
    /// <summary>
    /// Static helper class wrapper around the ErrorReportingInternal class.
    /// </summary>
    public static class ErrorReporter
    {
        /// <summary>
        /// Null until the first Initialize; every static member checks for that.
        /// </summary>
        private static ErrorReportingInternal _wrapper;

        /// <summary>
        /// Gets the current Dump Type.
        /// </summary>
        public static DumpType DumpType => _wrapper?.DumpType ?? DumpType.MiniDump;

        /// <summary>
        /// Gets the current Dump Path.
        /// </summary>
        public static string DumpPath => _wrapper?.DumpPath;

        /// <summary>
        /// Initializes the error reporting runtime.
        /// </summary>
        /// <param name="productName">The current product name.</param>
        /// <param name="productVersion">The current product version.</param>
        /// <param name="dsn">The DSN string to initialize to direct reporting.</param>
        /// <param name="dumpType">The minidump type to write on a fatal exception.</param>
        /// <param name="dumpPath">The location to store the dumpfile.</param>
        /// <param name="debug">A flag controling whether the uploading process is created in debug mode or not.</param>
        public static void Initialize(string productName, string productVersion, string dsn = null, DumpType dumpType = DumpType.None, string dumpPath = "", bool debug = false)
        {
            // Lazy initialization
            if (_wrapper == null)
            {
                // The wrapper is created only once, so debug takes effect only on the first call.
                _wrapper = new ErrorReportingInternal(debug);
            }
            // Initialize runs on every call, including repeat calls on an existing wrapper.
            _wrapper.Initialize(productName, productVersion, dsn, dumpType, dumpPath);
        }

        /// <summary>
        /// Queries if the error reporting runtime is initialized.
        /// </summary>
        public static bool IsInitialized()
        {
            // The wrapper must exist and also report itself initialized.
            return _wrapper != null && _wrapper.IsInitialized;
        }

        /// <summary>
        /// Allows tags to be set. Should only be used before capture occurs.
        /// This method looks up a tag or creates a new tag with the given value if that
        /// tag does not exist, and sets the tag value to the updated string.
        /// </summary>
        public static void SetStringTag(string key, string value)
        {
            // Tags set before initialization are dropped without error.
            if(IsInitialized())
            {
                _wrapper.SetStringTag(key, value);
            }
        }

        /// <summary>
        /// Captures an exception and report it to the server.
        /// </summary>
        public static void CaptureException(Exception exception, ErrorLevel level, string errorId = "", string message = "")
        {
            // Forwards whenever a wrapper exists, even if its IsInitialized is still false.
            if (_wrapper != null)
            {
                _wrapper.CaptureException( exception, level, errorId, message );
            }
        }

        /// <summary>
        /// Does nothing before the first Initialize.
        /// </summary>
        public static void Flush()
        {
            _wrapper?.Flush();
        }

        /// <summary>
        /// Initializes the error reporting runtime.
        /// </summary>
        /// <param name="productName">The current product name.</param>
        /// <param name="productVersion">The current product version.</param>
        /// <param name="wrapper">An instance of the internal error reporting class.</param>
        /// <param name="dsn">The DSN string to initialize to direct reporting.</param>
        /// <param name="dumpType">The minidump type to write on a fatal exception.</param>
        /// <param name="dumpPath">The location to store the dumpfile.</param>
        /// <param name="debug">A flag controling whether the uploading process is created in debug mode or not.</param>
        internal static void Initialize(string productName, string productVersion, ErrorReportingInternal wrapper, string dsn = null, DumpType dumpType = DumpType.None, string dumpPath = "", bool debug = false)
        {
            // Replaces any existing wrapper. Because it is then non-null, the public Initialize
            // creates none, and debug is ignored.
            _wrapper = wrapper;
            Initialize(productName, productVersion, dsn, dumpType, dumpPath, debug);
        }
    }
}
