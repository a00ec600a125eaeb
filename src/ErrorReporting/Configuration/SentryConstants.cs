/*
 * Holds shared string constants for error reporting: a default Sentry DSN, scope and context keys,
 * and tag keys that name the reporting client, the product assembly and the host OS.
 */
namespace NationalInstruments.ErrorReporting.Configuration
{
    internal sealed class SentryConstants
    {
        public const string DefaultDSN = "https://examplePublicKey@o0.ingest.sentry.io/0";

        public const string ErrorIdKey = "ErrorId";

        public const string ExtraContextKey = "Extra";

        public const string MessageContextKey = "message";

        public const string ErrorReportingAssemblyNameTagKey = "evrabex.client.name";

        public const string ErrorReportingAssemblyVersionTagKey = "evrabex.client.version";

        public const string ProductAssemblyNameTagKey = "product.assembly.name";

        public const string ProductAssemblyVersionTagKey = "product.assembly.version";

        public const string OSTagKey = "host.os";

        public const string OSNameTagKey = "host.os.name";

        public const string WindowsOSName = "Windows";

        /// <summary>
        /// nameof yields the literal "Unknown", which UDCSettingsFile uses as its default machine
        /// status.
        /// </summary>
        internal const string Unknown = nameof(Unknown);
    }
}
