/*
 * Holds the string keys and defaults shared with ErrorReportingInternal: the fallback DSN used
 * when Init gets a blank one, the tag and context keys written onto events and scopes, the Windows
 * OS name, and the Unknown fallback for environment and OS text.
 */
namespace NationalInstruments.ErrorReporting.Configuration
{
    internal class SentryConstants
    {
        public const string DefaultDSN = "https://YOUR_PUBLIC_KEY@YOUR_ORG_ID.ingest.sentry.io/YOUR_PROJECT_ID";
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
        internal const string Unknown = "Unknown";
    }
}
