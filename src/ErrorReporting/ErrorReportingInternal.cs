/*
 * Sets up the Sentry SDK for one product, sends handled exceptions, and through a before-send hook
 * adds environment, OS and assembly tags to each outgoing event and can write a process dump for
 * it. Initialize must run first. It reads settings.json, and it stops early under Wine, when
 * settings disable reporting, or when the product name or version is missing. Otherwise it enables
 * dump generation, starts a background lookup of internal status, initializes the SDK and sets
 * IsInitialized. CaptureException and Flush do nothing until IsInitialized is true.
 * BeforeSendCallback waits for the status lookup, and it writes each dump under DumpPath, named
 * after the event id; only minidumps are attached to the event.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using NationalInstruments.ErrorReporting.Configuration;
using NationalInstruments.ErrorReporting.DumpGeneration;
using NationalInstruments.ErrorReporting.Helpers;
using NationalInstruments.ErrorReporting.Logging;
using NationalInstruments.UDC.Core.Configuration;
using NationalInstruments.UDC.Core.Configuration.WebPipelineConfiguration.Internal;
using NationalInstruments.UDC.Core.ComputerInfo.InternalStatus;
using NationalInstruments.UDC.Core.ComputerInfo.InternalStatus.Internal;
using Sentry;
using Sentry.Extensibility;
using NationalInstruments.UDC.Core.Helpers;
using System.Runtime.InteropServices;
using NationalInstruments.UDC.Core.ComputerInfo.Internal;
using System.Collections.Generic;
using System.Diagnostics;
using SentryConstants = NationalInstruments.ErrorReporting.Configuration.SentryConstants;

namespace NationalInstruments.ErrorReporting
{
    internal sealed class ErrorReportingInternal
    {
        internal const int DumpGenerationTimeoutSeconds = 25;
        /// <summary>
        /// Passed to SentryOptions.FlushTimeout in Initialize, so a flush waits at most 10 seconds.
        /// </summary>
        internal const int FlushTimeoutSeconds = 10;
        /// <summary>
        /// Cap on the events the SDK keeps in its disk cache, which Initialize points at the dump
        /// path.
        /// </summary>
        internal const int SentryMaxCachedEvents = 20;
        private readonly IWebPipelineConfigurationDownloader _webPipelineConfigurationDownloader;
        private readonly IWebPipelineConfigurationParser _webPipelineConfigurationParser;
        private readonly IInternalStatusChecker _internalStatusChecker;
        private readonly IRegistryInfo _registryInfo;
        private readonly ISentryWrapper _sentryWrapper;
        private readonly IDumpGenerator _dumpGenerator;
        private readonly IDiskSpaceInfo _diskSpaceInfo;
        /// <summary>
        /// Built from the shared registry reader rather than injected; it is queried in Initialize,
        /// in InitializeDumpGeneration and again for each event's OS tags.
        /// </summary>
        private readonly WineDetector _wineDetector;
        private readonly ILinuxInfo _linuxInfo;
        /// <summary>
        /// Deferred so that Linux OS details are only read, and a LinuxInfo only created, the first
        /// time an event is tagged while running under Wine.
        /// </summary>
        private readonly Lazy<IDictionary<string, string>> _linuxOSInfo;
        /// <summary>
        /// Both version lookups run at most once, on the first event that needs them, and they hold
        /// null if the lookup failed.
        /// </summary>
        private readonly Lazy<FileVersionInfo> _errorReportingAssemblyFileInfo;
        private readonly Lazy<FileVersionInfo> _productAssemblyFileInfo;
        private readonly IUDCSettingsFileParser _udcSettingsFileParser;
        /// <summary>
        /// Holds defaults until InitializeUDCSettingsFile replaces them, and it falls back to
        /// defaults if parsing throws.
        /// </summary>
        private UDCSettingsFile _udcSettingsFile;
        /// <summary>
        /// Started in Initialize before the SDK is set up, so it exists before any event can reach
        /// BeforeSendCallback.
        /// </summary>
        private Task<string> _internalStatusTask;
        /// <summary>
        /// Starts as a DebugLogger that discards everything, and it is swapped for a FileLogger
        /// only when debug is on.
        /// </summary>
        private IDiagnosticLogger _logger;
        private bool _debug;

        /// <summary>
        /// Production entry point that supplies a real implementation for every dependency.
        /// </summary>
        public ErrorReportingInternal(
            bool debug = false)
            :
            this(debug,
                new WebPipelineConfigurationDownloader(),
                new WebPipelineConfigurationParser(),
                new PingInternalStatusChecker(),
                new UDCSettingsFileParser(),
                new RegistryInfo(),
                new SentryWrapper(),
                new DumpGenerator(),
                new DiskSpaceInfo(),
                new LinuxInfo())
        {

        }
        
        /// <summary>
        /// A null argument gets the default implementation, except linuxInfo, which is left null
        /// here and only created inside the lazy OS-info factory.
        /// </summary>
        internal ErrorReportingInternal(
            bool debug = false,
            IWebPipelineConfigurationDownloader webPipelineConfigurationDownloader = null,
            IWebPipelineConfigurationParser webPipelineConfigurationParser = null,
            IInternalStatusChecker internalStatusChecker = null,
            IUDCSettingsFileParser udcSettingsFileParser = null,
            IRegistryInfo registryInfo = null,
            ISentryWrapper sentryWrapper = null,
            IDumpGenerator dumpGenerator = null,
            IDiskSpaceInfo diskSpaceInfo = null,
            ILinuxInfo linuxInfo = null)
        {
            _debug = debug;
            // Stays false until InitializeDumpGeneration gets through every check.
            DumpGenerationEnabled = false;
            _webPipelineConfigurationDownloader = webPipelineConfigurationDownloader ?? new WebPipelineConfigurationDownloader();
            _webPipelineConfigurationParser = webPipelineConfigurationParser ?? new WebPipelineConfigurationParser();
            _internalStatusChecker = internalStatusChecker ?? new PingInternalStatusChecker();
            _udcSettingsFileParser = udcSettingsFileParser ?? new UDCSettingsFileParser();
            _registryInfo = registryInfo ?? new RegistryInfo();
            _sentryWrapper = sentryWrapper ?? new SentryWrapper();
            _dumpGenerator = dumpGenerator ?? new DumpGenerator();
            _diskSpaceInfo = diskSpaceInfo ?? new DiskSpaceInfo();
            _wineDetector = new WineDetector(_registryInfo);
            _udcSettingsFile = new UDCSettingsFile();
            _logger = new DebugLogger();
            _linuxInfo = linuxInfo;
            _linuxOSInfo = new Lazy<IDictionary<string, string>>(() =>
            {
                // Assigns the captured parameter, so a LinuxInfo is created only if the lazy value
                // is actually requested.
                linuxInfo = linuxInfo ?? new LinuxInfo();
                return linuxInfo.GetLinuxOSInfo();
            });
            // Method-group factories run on first access to Value; a null result is cached, so the
            // lookup is not retried.
            _errorReportingAssemblyFileInfo = new Lazy<FileVersionInfo>(GetAssemblyFileVersionInfo);
            _productAssemblyFileInfo = new Lazy<FileVersionInfo>(GetCurrentProcessVersionInfo);

            // IsInitialized has a public setter, so it is reset here and only Initialize sets it
            // to true.
            IsInitialized = false;
        }

        /// <summary>
        /// What type of dump will we generate when an exception is occurs (if any)
        /// </summary>
        public DumpType DumpType { get; private set; }

        /// <summary>
        /// Path to disk cache containing exceptions that haven't been sent yet
        /// </summary>
        public string DumpPath { get; private set; }

        /// <summary>
        /// True if sentry has been initialized successfully
        /// </summary>
        public bool IsInitialized { get; set; }

        /// <summary>
        /// True if dump generation has been successfully initialized
        /// </summary>
        internal bool DumpGenerationEnabled { get; private set; }

        /// <summary>
        /// Each early return leaves IsInitialized as it was, so later captures are ignored; any
        /// exception is logged and swallowed, so the caller never sees a failure.
        /// </summary>
        public void Initialize(string productName, string productVersion, string dsn = null, DumpType dumpType = DumpType.None, string dumpPath = "")
        {
            try
            {
                // Stored before any early return, because InitializeDumpGeneration and
                // BeforeSendCallback read these properties rather than the arguments.
                DumpType = dumpType;
                DumpPath = dumpPath;

                SentryUser sentryUser = new SentryUser();
                SentryOptions sentryOptions = new SentryOptions();

                // Must run before the debug flag and the Enabled check, which both read the parsed
                // settings.
                InitializeUDCSettingsFile();

                // Settings can turn debug on but never off, because the constructor flag is OR-ed
                // with the setting.
                _debug |= _udcSettingsFile.EVRABEX.Debug;

                // Enable UDC debug logging
                if (_debug)
                {
                    sentryOptions.Debug = _debug;
                    // A new GUID per call gives each run its own log file in the temp folder, for
                    // example ErrorReporting-<guid>.txt.
                    string logFilePath = Path.Combine(Path.GetTempPath(), string.Format("ErrorReporting-{0}.txt", Guid.NewGuid()));
                    sentryOptions.DiagnosticLogger = new FileLogger(logFilePath, true);
                    // Shares the SDK's logger, so this class's own messages land in the same file.
                    _logger = sentryOptions.DiagnosticLogger;
                }

                // Wine detection
                bool underWine = _wineDetector.CheckUnderWine();

                if (underWine)
                {
                    IsInitialized = false;
                    _logger.LogInfo("Error reporting is not initialized while running under Wine.");
                    return;
                }

                if (!_udcSettingsFile.EVRABEX.Enabled)
                {
                    IsInitialized = false;
                    _logger.LogInfo("Error reporting is not initialized because EVRABEX is disabled in local settings.");
                    return;
                }

                // Unlike the two checks above, this path logs a warning and does not set
                // IsInitialized explicitly.
                if (string.IsNullOrWhiteSpace(productName) || string.IsNullOrWhiteSpace(productVersion))
                {
                    _logger.LogWarning("Missing product name and/or product version.");
                    return;
                }

                sentryOptions.Release = productName + "@" + productVersion;
                sentryOptions.FlushTimeout = TimeSpan.FromSeconds(FlushTimeoutSeconds);
                // A placeholder only: BeforeSendCallback replaces it with the internal status
                // whenever that status is non-empty.
                sentryOptions.Environment = SentryConstants.Unknown;

                // Runs after DumpType and DumpPath are stored, and before the SDK starts, so the
                // before-send hook sees the final DumpGenerationEnabled value.
                InitializeDumpGeneration();

                //fetch internal status on a background thread
                _internalStatusTask = Task.Run(() =>
                {
                    return GetInternalStatus();
                });

                // Configure scope
                sentryUser.Id = _udcSettingsFile.UDCCommon.UID;

                // Turn on global crash capture handling.
                sentryOptions.IsGlobalModeEnabled = true;

                sentryOptions.MaxCacheItems = SentryMaxCachedEvents;
                sentryOptions.CacheDirectoryPath = dumpPath;

                // A null or whitespace dsn falls back to the built-in default.
                sentryOptions.Dsn = string.IsNullOrWhiteSpace(dsn) ? "https://<public-key>@sentry.example/<project-id>" : dsn;

                // The lambda ties the SDK's before-send hook to this instance's
                // BeforeSendCallback, which SentryWrapper registers before SentrySdk.Init.
                _sentryWrapper.Initialize(
                    sentryOptions,
                    (sentryEvent, hint) => BeforeSendCallback(sentryEvent, hint));

                // Configure the scope
                _sentryWrapper.ConfigureScope(scope =>
                {
                    ConfigureScope(scope, sentryUser);
                });

                // Reached only after SDK init and scope setup, so an exception in either leaves
                // captures disabled.
                IsInitialized = true;
                _logger.LogInfo("Error reporting initialized for " + productName + " " + productVersion + ".");
            }
            catch(Exception ex)
            {
                _logger.LogError("Failed to Initialize.",ex);
            }
        }

        /// <summary>
        /// Does not check IsInitialized; it goes straight to the SDK's current scope.
        /// </summary>
        public void SetStringTag(string key, string value)
        {
            _sentryWrapper.ConfigureScope(scope =>
            {
                scope.SetTag(key, value);
            });
        }

        /// <summary>
        /// Ignored before Initialize succeeds; exceptions are logged, not rethrown.
        /// </summary>
        public void CaptureException(Exception exception, ErrorLevel level, string errorId = "", string message = "")
        {
            try
            {
                if (!IsInitialized)
                {
                    _logger.LogWarning("Not initialized, ignoring request to capture exception.");
                    return;
                }

                if (exception == null)
                {
                    // With neither an exception nor a message there is nothing to report, so the
                    // call is dropped.
                    if (string.IsNullOrWhiteSpace(message))
                    {
                        _logger.LogWarning("Exception object missing, ignoring request to capture exception.");
                        return;
                    }
                    else
                    {
                        // A message on its own is wrapped in a StackTraceReportingException, so
                        // the SDK still receives an exception object.
                        exception = new StackTraceReportingException(message);
                        _logger.LogWarning($"Exception object missing, creating {nameof(StackTraceReportingException)} to upload the stack trace: {exception}");
                    }
                }

                var fingerprints = new List<string>();
                var context = new Dictionary<string, string>();
                // For example, errorId "E42" gives the fingerprint ["{{ default }}", "E42"], which
                // adds the id to Sentry's default grouping instead of replacing it.
                if (!string.IsNullOrWhiteSpace(errorId))
                {
                    fingerprints.Add("{{ default }}");
                    fingerprints.Add(errorId);
                }
                if (!string.IsNullOrWhiteSpace(message))
                {
                    context.Add(SentryConstants.MessageContextKey, message);
                }

                // Built once and handed to the SDK for this capture only, so fingerprint, tag,
                // level and context do not leak into other events.
                Action<Scope> configureScope = scope =>
                {
                    if (fingerprints.Any())
                    {
                        scope.SetFingerprint(fingerprints);
                        scope.SetTag(SentryConstants.ErrorIdKey, errorId);
                    }
                    // The level is a plain enum cast, so ErrorLevel values must match SentryLevel
                    // values.
                    scope.Level = ErrorLevelHelper.ConvertToSentryLevel(level);
                    if (context.Any())
                    {
                        // All extra details go under one context key; at present that is only the
                        // message.
                        scope.Contexts[SentryConstants.ExtraContextKey] = context;
                    }
                };

                _logger.LogInfo("Capturing a handled exception.");
                _sentryWrapper.CaptureException(exception, configureScope);
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to capture exception.", ex);
            }
        }

        /// <summary>
        /// Does nothing before initialization, so it is safe to call unconditionally at shutdown.
        /// </summary>
        public void Flush()
        {
            if (IsInitialized)
            {
                _sentryWrapper.Flush();
                _logger.LogInfo("Manual flush performed.");
            }
        }

        /// <summary>
        /// Read dump configuration and initialize dump generation
        /// </summary>
        private void InitializeDumpGeneration()
        {
            try
            {
                if (_wineDetector.CheckUnderWine())
                {
                    DumpGenerationEnabled = false;
                    _logger.LogInfo("Wine detected. Dump generation disabled.");
                    return;
                }

                // Both a dump path and a dump type other than None are needed, for example
                // Initialize called with its defaults "" and None.
                if (string.IsNullOrEmpty(DumpPath) || DumpType == DumpType.None)
                {
                    DumpGenerationEnabled = false;
                    _logger.LogInfo("No dump path or dump type specified. Dump generation disabled.");
                    return;
                }

                int processId = Process.GetCurrentProcess().Id;
                // For example "C:\Dumps" gives "C:\", while a relative path such as "dumps" gives
                // an empty root and disables dumps.
                string diskName = Path.GetPathRoot(DumpPath);
                if (string.IsNullOrEmpty(diskName))
                {
                    DumpGenerationEnabled = false;
                    _logger.LogWarning("Unable to determine the root disk. Dump generation disabled.");
                    return;
                }

                // Only the drive is recorded here; free space is queried per event by
                // DumpGenerationHelper.
                _diskSpaceInfo.Initialize(diskName);
                _dumpGenerator.Initialize(processId, _registryInfo, _logger, null);
                // Set only after both helpers initialize, so a throw from either lands in the
                // catch with dumps disabled.
                DumpGenerationEnabled = true;
                _logger.LogInfo("Dump generation enabled.");
            }
            catch (Exception ex)
            {
                DumpGenerationEnabled = false;
                _logger.LogError("Exception in InitializeDumpGeneration.", ex);
            }
        }

        /// <summary>
        /// Read settings.json if it exists and update local settings based on the configured values
        /// </summary>
        private void InitializeUDCSettingsFile()
        {
            try
            {
                string udcSettingsPath = UDCSettingsFileConstants.GetUDCSettingsPath(_wineDetector);
                // A missing or unreadable file throws and falls through to defaults, which
                // BeforeSendCallback also relies on for WriteDumpTimeout and CacheMiniDumpsOnDisk.
                _udcSettingsFile = _udcSettingsFileParser.ParseTopLevelSettings(udcSettingsPath);
            }
            catch (Exception ex)
            {
                _udcSettingsFile = new UDCSettingsFile(); // ensure this ends up with defaults for _udcSettingsFile
                _logger.LogError("Unable to read settings.json.", ex);
            }
        }

        /// <summary>
        /// Determines internal status by communicating with the configured server via ping
        /// </summary>
        /// <returns>Internal status (Unknown if there was an error)</returns>
        private string GetInternalStatus()
        {
            try
            {
                // An empty or malformed URL throws here, which the catch turns into Unknown.
                var uri = new Uri(_udcSettingsFile.EVRABEX.WebPipelineConfiguration);
                var json = _webPipelineConfigurationDownloader.Download(uri);

                var settings = _webPipelineConfigurationParser.Parse(json);
                // Without a ServerToPing entry in the downloaded configuration, the status stays
                // Unknown.
                if (settings.TryGetValue(ConfigurationConstants.ServerToPing, out string serverName))
                {
                    return _internalStatusChecker.GetInternalStatus(serverName, _udcSettingsFile.UDCCommon.MS);
                }

                return SentryConstants.Unknown;
            }
            catch (Exception ex)
            {
                _logger.LogError("Error determining internal status.", ex);
                // Never throws, so the .Result call in BeforeSendCallback gets Unknown rather than
                // an exception.
                return SentryConstants.Unknown;
            }
        }

        /// <summary>
        /// Configures the sentry scope
        /// </summary>
        /// <param name="scope">Sentry scope</param>
        /// <param name="user">Sentry user</param>
        private void ConfigureScope(Scope scope, SentryUser user)
        {
            // Avoids attaching a user record with an empty id.
            if (!string.IsNullOrWhiteSpace(user.Id))
            {
                scope.User = user;
            }
        }

        /// <summary>
        /// Detailed host OS tags
        /// </summary>
        /// <param name="sentryEvent"></param>
        private void SetOSInfoTags(SentryEvent sentryEvent)
        {
            // Both values are computed per event, and each falls back to Unknown on its own.
            string osName = GetOSName();
            string osInfo = GetOSInfo();

            sentryEvent.SetTag(SentryConstants.OSNameTagKey, osName);
            sentryEvent.SetTag(SentryConstants.OSTagKey, osInfo);
            _logger.LogInfo("SetOSInfoTags: " + osName + " " + osInfo);
        }

        private string GetOSName()
        {
            try
            {
                // Wine is checked before the platform tests, so it takes precedence over them.
                if (_wineDetector.CheckUnderWine())
                {
                    return LinuxInfoConstants.WineOsName;
                }

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return SentryConstants.WindowsOSName;
                } else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    return LinuxInfoConstants.OsName;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error in GetOSName.", ex);
            }

            // Any platform other than Windows, Linux or Wine (macOS, for example) and any
            // exception both end here.
            return SentryConstants.Unknown;
        }

        private string GetOSInfo()
        {
            try
            {
                if (_wineDetector.CheckUnderWine())
                {
                    // Joins distro and version from the Linux OS info; a missing key throws, is
                    // logged, and yields Unknown.
                    return _linuxOSInfo.Value[LinuxInfoConstants.OsDistro] + " " + _linuxOSInfo.Value[LinuxInfoConstants.OsVersion];
                }

                // The OS name and its version, such as "Windows 10.0.19045.0".
                return string.Format("{0} {1}", GetOSName(), Environment.OSVersion.Version);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error in GetOSInfo.", ex);
            }

            return SentryConstants.Unknown;
        }

        private void SetErrorReportingAssemblyInfoTags(SentryEvent sentryEvent)
        {
            SetFileInfoTags(sentryEvent, _errorReportingAssemblyFileInfo.Value, SentryConstants.ErrorReportingAssemblyNameTagKey, SentryConstants.ErrorReportingAssemblyVersionTagKey);
        }

        private void SetProductAssemblyInfoTags(SentryEvent sentryEvent)
        {
            SetFileInfoTags(sentryEvent, _productAssemblyFileInfo.Value, SentryConstants.ProductAssemblyNameTagKey, SentryConstants.ProductAssemblyVersionTagKey);
        }

        /// <summary>
        /// Called with the cached lazy values; null means the lookup failed earlier, so no tags are
        /// set.
        /// </summary>
        private void SetFileInfoTags(SentryEvent sentryEvent, FileVersionInfo fileInfo, string nameTag, string versionTag)
        {
            if (fileInfo == null)
            {
                _logger.LogWarning("Error in SetFileInfoTags: fileInfo parameter is null");
                return;
            }

            try
            {
                // Only the file name is kept, without its directory, for example "App.exe".
                string fileName = Path.GetFileName(fileInfo.FileName);
                sentryEvent.SetTag(nameTag, fileName);
                sentryEvent.SetTag(versionTag, fileInfo.FileVersion);
                _logger.LogInfo("SetFileInfoTags: " + fileName + " " + fileInfo.FileVersion);
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Error in SetFileInfoTags.", ex);
            }
        }

        private FileVersionInfo GetAssemblyFileVersionInfo()
        {
            try
            {
                // The executing assembly is this error-reporting library, not the host product.
                var assembly = Assembly.GetExecutingAssembly();

                if (assembly != null)
                {
                    return FileVersionInfo.GetVersionInfo(assembly.Location);
                }
                else
                {
                    _logger.LogWarning("GetAssemblyFileVersionInfo: GetExecutingAssembly returns null.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Error in GetAssemblyFileVersionInfo.", ex);
            }
            return null;
        }

        private FileVersionInfo GetCurrentProcessVersionInfo()
        {
            try
            {
                // The main module of the current process is the host executable, which supplies
                // the product tags.
                return Process.GetCurrentProcess().MainModule.FileVersionInfo;
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Error in GetCurrentProcessVersionInfo.", ex);
            }

            return null;
        }

        /// <summary>
        /// Blocks until the internal status is known, then tags the event. If dumps are enabled and
        /// DumpGenerationHelper picks a type, it writes the dump synchronously and attaches it when
        /// it is a minidump. The event is returned in every case, so a failure only loses the dump.
        /// </summary>
        private SentryEvent BeforeSendCallback(SentryEvent sentryEvent, SentryHint hint)
        {
            try
            {
                _logger.LogInfo($"Error report generated. id: {sentryEvent.EventId}.");

                // .Result waits for the background ping started in Initialize, so the first event
                // can be delayed until that lookup finishes.
                var internalStatus = _internalStatusTask.Result;
                if (!string.IsNullOrEmpty(internalStatus))
                {
                    sentryEvent.Environment = internalStatus;
                }

                //set a more detailed OS info
                SetOSInfoTags(sentryEvent);

                SetErrorReportingAssemblyInfoTags(sentryEvent);

                SetProductAssemblyInfoTags(sentryEvent);

                // Tags are added before this check, so events carry them even when dumps are off.
                if (!DumpGenerationEnabled)
                {
                    return sentryEvent;
                }

                //determine if full dump should be generated
                ErrorLevel errorLevel = ErrorLevelHelper.ConvertToErrorLevel(sentryEvent.Level);

                // Combines registry settings, free disk space, the event's level and the
                // configured DumpType; None means no dump for this event.
                DumpType dumpType = DumpGenerationHelper.ShouldGenerateDumpsForDumpType(_registryInfo, _diskSpaceInfo, errorLevel, DumpType, _logger);

                if (dumpType == DumpType.None)
                {
                    _logger.LogInfo("Dump generation skipped.");
                    return sentryEvent;
                }

                // Named after the event id so the dump file can be matched to its report.
                string filename = sentryEvent.EventId.ToString() + ".dmp";
                string generateFilename = Path.Combine(DumpPath, filename);
                _logger.LogInfo("Generating dump file " + generateFilename + ".");

                // Creates the folder if it is missing; this is a no-op when it already exists.
                Directory.CreateDirectory(DumpPath);

                // The setting is in seconds; for example 25 becomes 25000 ms for the generator.
                int dumpGenerationTimeoutMS = (int)TimeSpan.FromSeconds(_udcSettingsFile.EVRABEX.WriteDumpTimeout).TotalMilliseconds;
                bool ok = _dumpGenerator.GenerateDump(dumpType, generateFilename, dumpGenerationTimeoutMS);
                if (!ok)
                {
                    _logger.LogWarning("ERROR generating dump file.");
                    return sentryEvent;
                }

                _logger.LogInfo(string.Format("{0} written to disk {1}.", dumpType, generateFilename));

                // For example, a minidump with CacheMiniDumpsOnDisk false is deleted once the SDK
                // has read it, and with it true the file stays under DumpPath; full dumps are
                // never attached, so for them the flag has no effect.
                bool deleteOnClose = dumpType == DumpType.Full || !_udcSettingsFile.EVRABEX.CacheMiniDumpsOnDisk;

                // Only minidumps are attached to the event; full dumps stay on disk in DumpPath.
                if (dumpType == DumpType.MiniDump)
                {
                    var attachmentContent = new Helpers.FileAttachmentContent(generateFilename, deleteOnClose);
                    var attachment = new SentryAttachment(AttachmentType.Default, attachmentContent, filename, null);
                    // The file is opened when the SDK reads the attachment, not here.
                    hint.Attachments.Add(attachment);
                    _logger.LogInfo("Minidump attached " + generateFilename + ".");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error in BeforeSendCallback.", ex);
            }

            return sentryEvent;
        }
    }
}
