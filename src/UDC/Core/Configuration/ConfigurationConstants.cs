namespace NationalInstruments.UDC.Core.Configuration
{
    public static class ConfigurationConstants
    {
        /// <summary>
        /// Returns a constant string representing the CEIP log type
        /// </summary>
        public const string CeipLogType = "Ceip";

        /// <summary>
        /// Returns a constant string representing the SLCP log type
        /// </summary>
        public const string SlcpLogType = "Slcp";

        /// <summary>
        /// Returns a constant string representing the Feedback log type
        /// </summary>
        public const string IpfLogType = "Ipf";

        /// <summary>
        /// Matches the MS property name in UDCSettingsFile.CommonSettings.
        /// </summary>
        internal const string InternalMachineStatus = "MS";

        internal const string VLAStatus = "UnderVLA";

        internal const string ServerToPing = "ServerToPing";

        internal const string WebPipelineConfiguration = "WebPipelineConfig";

        internal const string NextUploadTime = "NextUploadTime";

        internal const string MaxZipSize = "MaxZipSize";

        internal const string MaxFeedbackSize = "MaxFeedbackSize";

        internal const string UploadServer = "UploadServer";

        internal const string SfServer = "SfServer";

        internal const string GainsightProductKey = "GainsightProductKey";

        internal const string GainsightInternalProductKey = "GainsightInternalProductKey";

        internal const string SuccessfulUploadTimeIncrement = "SuccessfulUploadTimeIncrement";

        internal const string FailedUploadTimeIncrement = "FailedUploadTimeIncrement";

        /// <summary>
        /// Same URL that UDCSettingsFile and EVRABEXSettings use as their default.
        /// </summary>
        internal const string DefaultCeipWebPipelineConfiguration = "https://api.telemetry.example/routing/api/CEIP-3.json";

        internal const string DefaultSlcpWebPipelineConfiguration = "https://api.telemetry.example/routing/api/SLCP-4.json";

        internal const string DefaultIpfWebPipelineConfiguration = "https://api.telemetry.example/routing/api/IPF-3.json";

        internal const long DefaultMaxFeedback = 10485760L; // 10 * 1024 * 1024 // 10 MB

        internal const long DefaultMaxZip = 52428800L; // 50 * 1024 * 1024 // 50 MB

        internal const long MaxUploadSize = 524288000; // 500 * 1024 * 1024 // 500 MB

        /// <summary>
        /// 10,000,000 is the number of TimeSpan ticks per second, so this is 604,800 seconds
        /// expressed in ticks.
        /// </summary>
        internal const long DefaultSuccessfulUploadTimeIncrement = 604800L * 10000000L; // One week (As far as task scheduler is concerned).

        /// <summary>
        /// 3,600 seconds expressed in ticks, at 10,000,000 ticks per second.
        /// </summary>
        internal const long DefaultFailedUploadTimeIncrement = 3600L * 10000000L; // One hour (As far as task scheduler is concerned).

        internal const string ThresholdToLogQueueMetric = "LoggerThresholdToLogQueueMetrics";

        internal const string GeneralKillSwitchName = "GeneralKS";

        internal const string WebPipelineKillSwitchName = "WebPipelineKS";

        internal const string SystemInfoKillSwitchName = "SystemInfoKS";

        internal const string SFKillSwitchName = "SFKS";

        internal const string InternalStatusKillSwitchName = "InternalStatusKS";

        internal const string SysCfgKillSwitchName = "SysCfgKS";

        internal const string VlaKillSwitchName = "VlaKS";

        internal const string WmiKillSwitchName = "WmiKS";

        internal const string DirectXKillSwitchName = "DirectXKS";

        internal const string MonitorInfoKillSwitchName = "MonitorInfoKS";

        internal const string UserInfoKillSwitchName = "UserInfoKS";

        internal const string AccessibilityInfoKillSwitchName = "AccessibilityInfoKS";

        internal const string PathPresenceKillSwitchName = "PathPresenceKS";

        internal const string KillSwitchEnabled = "SwitchEnabled";
    }
}
