/*
 * Models the settings file as two nested sections, common settings and error report settings. Each
 * section sets defaults in its constructor, so a partly filled JSON file still yields usable
 * values. UDCSettingsFileParser deserializes into this class. Newtonsoft.Json calls the
 * parameterless constructors and then sets only the properties present in the JSON. Equality is by
 * value across both sections, and each nested class compares its own properties.
 */
using System;
using NationalInstruments.UDC.Core.Configuration;

namespace NationalInstruments.ErrorReporting.Configuration
{
    internal sealed class UDCSettingsFile
    {
        /// <summary>
        /// Sets a machine status of Unknown and the default CEIP web pipeline URL, which match what
        /// the nested constructors already assign, so a new instance equals one built from default
        /// nested sections.
        /// </summary>
        public UDCSettingsFile()
        {
            UDCCommon = new CommonSettings
            {
                MS = SentryConstants.Unknown,
            };

            EVRABEX = new EVRABEXSettings
            {
                WebPipelineConfiguration = ConfigurationConstants.DefaultCeipWebPipelineConfiguration
            };
        }

        /// <summary>
        /// UDC Common settings.
        /// </summary>
        public CommonSettings UDCCommon { get; set; }

        /// <summary>
        /// New Error Report settings.
        /// </summary>
        public EVRABEXSettings EVRABEX { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is not UDCSettingsFile settingsFile)
            {
                return false;
            }

            return UDCCommon.Equals(settingsFile.UDCCommon) &&
                EVRABEX.Equals(settingsFile.EVRABEX);
        }

        /// <summary>
        /// The anonymous type combines the hash codes of both sections, so instances that compare
        /// equal also hash alike.
        /// </summary>
        public override int GetHashCode() =>
            new { UDCCommon, EVRABEX }.GetHashCode();

        public sealed class CommonSettings
        {
            public CommonSettings()
            {
                MS = SentryConstants.Unknown;
                // UID starts as an empty string rather than null, so a fresh instance compares
                // equal under == to one whose UID was set to empty.
                UID = string.Empty;
            }

            /// <summary>
            /// Machine status.
            /// </summary>
            public string MS { get; set; }

            /// <summary>
            /// User ID.
            /// </summary>
            public string UID { get; set; }

            public override bool Equals(object obj)
            {
                if (obj is not CommonSettings commonSettings)
                {
                    return false;
                }

                return MS == commonSettings.MS &&
                    UID == commonSettings.UID;
            }

            public override int GetHashCode() =>
                new { MS, UID }.GetHashCode();
        }

        public sealed class EVRABEXSettings
        {
            public EVRABEXSettings()
            {
                // Error reports are enabled by default, Debug and CacheMiniDumpsOnDisk keep their
                // false default, and the dump timeout comes from
                // ErrorReportingInternal.DumpGenerationTimeoutSeconds.
                Enabled = true;
                WebPipelineConfiguration = ConfigurationConstants.DefaultCeipWebPipelineConfiguration;
                WriteDumpTimeout = ErrorReportingInternal.DumpGenerationTimeoutSeconds;
            }

            /// <summary>
            /// Enables New Error Reports send.
            /// </summary>
            public bool Enabled { get; set; }

            /// <summary>
            /// Enables debug New Error Reports.
            /// </summary>
            public bool Debug { get; set; }

            /// <summary>
            /// Enables caching of minidumps on disk.
            /// </summary>
            public bool CacheMiniDumpsOnDisk { get; set; }

            /// <summary>
            /// Max time the dump generation process can run in seconds
            /// </summary>
            public int WriteDumpTimeout { get; set; }

            /// <summary>
            /// Web pipeline server URL for New Error Report.
            /// </summary>
            public string WebPipelineConfiguration { get; set; }

            public override bool Equals(object obj)
            {
                if (obj is not EVRABEXSettings evrabexSettings)
                {
                    return false;
                }

                return Enabled == evrabexSettings.Enabled &&
                    Debug == evrabexSettings.Debug &&
                    CacheMiniDumpsOnDisk == evrabexSettings.CacheMiniDumpsOnDisk &&
                    WriteDumpTimeout == evrabexSettings.WriteDumpTimeout &&
                    WebPipelineConfiguration == evrabexSettings.WebPipelineConfiguration;
            }

            /// <summary>
            /// Hashes only the URL, which still agrees with Equals because any two instances that
            /// compare equal share the same WebPipelineConfiguration.
            /// </summary>
            public override int GetHashCode() =>
                WebPipelineConfiguration.GetHashCode();
        }
    }
}
