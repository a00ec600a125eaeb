/*
 * Connects a product to Sentry error reporting and optional memory dumps. Init reads the local
 * settings file, may switch to a file diagnostic logger, fills SentryOptions, prepares dump
 * generation, starts a background task that works out the environment, and registers
 * BeforeSendCallback. CaptureException and Flush do nothing until Init has set IsInitialized.
 * Sentry calls BeforeSendCallback for each event; it waits for that task and adds OS and assembly
 * tags. When DumpGenerationEnabled, it writes a dump to the temp folder, moves it to DumpPath if
 * it must be kept, and attaches minidumps. The settings, logger, dump fields and status task set
 * by Init are shared with that callback.
 */
using NationalInstruments.Core;
using NationalInstruments.ErrorReporting.Configuration;
using NationalInstruments.ErrorReporting.DumpGeneration;
using NationalInstruments.ErrorReporting.Helpers;
using NationalInstruments.ErrorReporting.Logging;
using NationalInstruments.UDC.Core.ComputerInfo.InternalStatus;
using NationalInstruments.UDC.Core.ComputerInfo.InternalStatus.Internal;
using NationalInstruments.UDC.Core.ComputerInfo.Wmi.Internal;
using NationalInstruments.UDC.Core.Configuration.WebPipelineConfig;
using NationalInstruments.UDC.Core.Configuration.WebPipelineConfig.Internal;
using NationalInstruments.UDC.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Reflection;
using Sentry;
using Sentry.Extensibility;

namespace NationalInstruments.ErrorReporting
{
    internal class ErrorReportingInternal
    {
        internal const int DumpGenerationTimeoutSeconds = 5;
        internal const int FlushTimeoutSeconds = 10;
        /// <summary>
        /// Passed to Sentry as MaxCacheItems, capping how many items it keeps in
        /// CacheDirectoryPath.
        /// </summary>
        internal const int SentryMaxCachedEvents = 20;

        private readonly IWebPipelineConfigDownloader webPipelineConfigDownloader;
        private readonly IWebPipelineConfigParser webPipelineConfigParser;
        private readonly IInternalStatusChecker internalStatusChecker;
        /// <summary>
        /// Starts as a default instance; InitializeUDCSettingsFile replaces it with the parsed
        /// file, or with a fresh default on failure, and the Enabled, Debug, WriteDumpTimeout and
        /// CacheMinidumpsOnDisk reads all go through it.
        /// </summary>
        private UDCSettingsFile udcSettingsFile;
        private readonly IUDCSettingsFileParser udcSettingsFileParser;
        /// <summary>
        /// Set by Init before Sentry is initialized, so BeforeSendCallback, which blocks on it,
        /// finds a started task.
        /// </summary>
        private Task<string> internalStatusTask;
        private readonly IRegistryInfo registryInfo;
        private readonly ISentryWrapper sentryWrapper;
        private readonly IDumpGenerator dumpGenerator;
        private readonly IDiskSpaceInfo diskSpaceInfo;
        private readonly WineDetector wineDetector;
        /// <summary>
        /// Starts as a DebugLogger, which drops every message; Init swaps in a FileLogger only in
        /// debug mode, so logging before that point is silent.
        /// </summary>
        private IDiagnosticLogger logger;
        private bool debug;
        private readonly ILinuxInfo linuxInfo;
        /// <summary>
        /// Read by GetOSInfo under Wine; the factory creates a LinuxInfo only if none was injected,
        /// and the OS info is read once and then reused.
        /// </summary>
        private readonly Lazy<IDictionary<string, string>> linuxOSInfo;
        /// <summary>
        /// Both are resolved on the first event; the factories return null on failure, and Lazy
        /// keeps that null, so the matching tags are skipped for every later event too.
        /// </summary>
        private readonly Lazy<FileVersionInfo> errorReportingAssemblyFileInfo;
        private readonly Lazy<FileVersionInfo> productAssemblyFileInfo;

        /// <summary>
        /// Builds the concrete default for each dependency and leaves diagnostics off unless debug
        /// is true.
        /// </summary>
        public ErrorReportingInternal(bool debug = false)
            : this(debug, new WebPipelineConfigDownloader(), new WebPipelineConfigParser(), new PingInternalStatusChecker(),
                 new UDCSettingsFileParser(), new RegistryInfo(), new SentryWrapper(), new DumpGenerator(), new DiskSpaceInfo(), new LinuxInfo())
        { }

        /// <summary>
        /// Each null dependency falls back to its default type, except linuxInfo, which is kept as
        /// given and only created inside the lazy factory when first needed.
        /// </summary>
        internal ErrorReportingInternal(
            bool debug = false,
            IWebPipelineConfigDownloader webPipelineConfigDownloader = null,
            IWebPipelineConfigParser webPipelineConfigParser = null,
            IInternalStatusChecker internalStatusChecker = null,
            IUDCSettingsFileParser udcSettingsFileParser = null,
            IRegistryInfo registryInfo = null,
            ISentryWrapper sentryWrapper = null,
            IDumpGenerator dumpGenerator = null,
            IDiskSpaceInfo diskSpaceInfo = null,
            ILinuxInfo linuxInfo = null)
        {
            this.debug = debug;
            // Stays false until InitializeDumpGeneration gets through all its checks.
            DumpGenerationEnabled = false;
            this.webPipelineConfigDownloader = webPipelineConfigDownloader ?? new WebPipelineConfigDownloader();
            this.webPipelineConfigParser = webPipelineConfigParser ?? new WebPipelineConfigParser();
            this.internalStatusChecker = internalStatusChecker ?? new PingInternalStatusChecker();
            this.udcSettingsFileParser = udcSettingsFileParser ?? new UDCSettingsFileParser();
            this.registryInfo = registryInfo ?? new RegistryInfo();
            this.sentryWrapper = sentryWrapper ?? new SentryWrapper();
            this.dumpGenerator = dumpGenerator ?? new DumpGenerator();
            this.diskSpaceInfo = diskSpaceInfo ?? new DiskSpaceInfo();
            this.wineDetector = new WineDetector(this.registryInfo);
            this.udcSettingsFile = new UDCSettingsFile();
            this.logger = new DebugLogger();
            this.linuxInfo = linuxInfo;
            this.linuxOSInfo = new Lazy<IDictionary<string, string>>(() =>
                {
                    linuxInfo = linuxInfo ?? new LinuxInfo();
                    return linuxInfo.GetLinuxOSInfo();
                });
            this.errorReportingAssemblyFileInfo = new Lazy<FileVersionInfo>(() => GetAssemblyFileVersionInfo());
            this.productAssemblyFileInfo = new Lazy<FileVersionInfo>(() => GetCurrentProcessVersionInfo());
            this.IsInitialized = false;
        }

        public DumpType DumpType { get; private set; }
        public string DumpPath { get; private set; }
        public bool IsInitialized { get; set; }
        internal bool DumpGenerationEnabled { get; private set; }

        public void Init(string productName, string productVersion, string dsn = null, DumpType dumpType = DumpType.None, string dumpPath="")
        {
            try
            {
                // Stored first because InitializeDumpGeneration reads both properties.
                DumpType = dumpType;
                DumpPath = dumpPath;

                var sentryUser = new User();
                // Settings are read before anything else because the Debug and Enabled flags below
                // come from them.
                InitializeUDCSettingsFile();

                var sentryOptions = new SentryOptions();
                // Enable diagnostic logging if requested via debug parameter or settings.json
                debug |= udcSettingsFile.EVRABEX.Debug;
                // In debug mode Sentry's diagnostics go to a new file in the temp folder, named
                // ErrorReporting-<guid>.txt so each run gets its own file, and this class's own
                // logging follows it.
                if (debug)
                {
                    sentryOptions.Debug = debug;
                    var logFileName = Guid.NewGuid();
                    var diagnosticLoggerPath = Path.Combine(Path.GetTempPath(), string.Format("ErrorReporting-{0}.txt", logFileName));
                    sentryOptions.DiagnosticLogger = new FileLogger(diagnosticLoggerPath, true);
                    logger = sentryOptions.DiagnosticLogger;
                }

                // Disabled in settings: Sentry is never initialized, so every later
                // CaptureException is ignored.
                if (!udcSettingsFile.EVRABEX.Enabled)
                {
                    IsInitialized = false;
                    logger.LogInfo("Error reporting is not initialized because EVRABEX is disabled in local settings.");
                    return;
                }
                // Returns without touching IsInitialized, so a first call leaves it false.
                if (string.IsNullOrWhiteSpace(productName) || string.IsNullOrWhiteSpace(productVersion))
                {
                    logger.LogWarning("Missing product name and/or product version.");
                    return;
                }
                
                sentryOptions.Release = productName + "@" + productVersion;
                sentryOptions.FlushTimeout = TimeSpan.FromSeconds(FlushTimeoutSeconds);
                sentryOptions.Environment = "Unknown"; // We will try to detect later
                
                // Must run after DumpType and DumpPath are set; it decides DumpGenerationEnabled
                // for the callback.
                InitializeDumpGeneration();

                // start environment detection and set later in the beforeSend callback to Sentry
                internalStatusTask = Task.Run(() => GetInternalStatus());

                // ConfigureScope only attaches this user when the settings file gave a non-blank
                // UID.
                sentryUser.Id = udcSettingsFile.UDCCommon.UID;
                sentryOptions.IsGlobalModeEnabled = true;
                sentryOptions.MaxCacheItems = SentryMaxCachedEvents;
                // Sentry's offline cache shares the dump directory; an empty dumpPath is passed on
                // as is.
                sentryOptions.CacheDirectoryPath = dumpPath;
                // A blank or missing dsn falls back to SentryConstants.DefaultDSN.
                sentryOptions.Dsn = string.IsNullOrWhiteSpace(dsn) ? SentryConstants.DefaultDSN : dsn;

                // The callback is registered in the same call that starts the SDK, so it applies
                // to every event from then on.
                sentryWrapper.Init(sentryOptions, (SentryEvent sentryEvent, Hint hint) => BeforeSendCallback(sentryEvent, hint));
                sentryWrapper.ConfigureScope(scope => ConfigureScope(scope, sentryUser));
                // Set only after every step has succeeded; an exception anywhere above skips it
                // and is only logged.
                IsInitialized = true;
                logger.LogInfo("Error reporting initialized for " + productName + " " + productVersion + ".");
            }
            catch (Exception ex)
            {
                logger.LogError("Failed to Initialize.", ex);
            }
        }

        public void CaptureException(Exception exception, ErrorLevel level, string errorId = "", string message = "")
        {
            try
            {
                // Calls made before a successful Init, or after Init returned early, are dropped
                // with a warning.
                if (!IsInitialized)
                {
                    logger.LogWarning("Not initialized, ignoring request to capture exception.");
                    return;
                }
                if (exception == null)
                {
                    logger.LogWarning("Exception object missing, ignoring request to capture exception.");
                    return;
                }
                var fingerprints = new List<string>();
                var context = new Dictionary<string, string>();

                // With an errorId, the fingerprint is Sentry's default grouping plus the id, so
                // the same exception with different ids lands in separate issues.
                if (!string.IsNullOrWhiteSpace(errorId))
                {
                    fingerprints.Add("{{ default }}");
                    fingerprints.Add(errorId);
                }
                if (!string.IsNullOrWhiteSpace(message))
                {
                    context.Add(SentryConstants.MessageContextKey, message);
                }

                // Runs on the scope for this capture only; the ErrorId tag is set only when
                // errorId is non-blank, since that is the only way fingerprints gets entries.
                var configureScope = new Action<Scope>(scope =>
                {
                    if (fingerprints.Any())
                    {
                        scope.SetFingerprint(fingerprints);
                        scope.SetTag(SentryConstants.ErrorIdKey, errorId);
                    }
                    // Numeric cast, so ErrorLevel values must line up with SentryLevel values.
                    scope.Level = SentryLevelHelper.ConvertErrorLevel(level);
                    if (context.Any())
                    {
                        // The message goes into a context named Extra under the key message.
                        scope.Contexts[SentryConstants.ExtraContextKey] = context;
                    }
                });
                logger.LogInfo("Capturing a handled exception.");
                sentryWrapper.CaptureException(exception, configureScope);
            }
            catch (Exception ex)
            {
                logger.LogError("Failed to capture exception.", ex);
            }
        }

        public void Flush()
        {
            // Before Init succeeds this does nothing, not even logging.
            if (IsInitialized)
            {
                sentryWrapper.Flush();
                logger.LogInfo("Manual flush performed.");
            }
        }

        /// <summary>
        /// Checks run in order (Wine, then path and type, then drive root); each early return
        /// leaves DumpGenerationEnabled false, and only reaching the end sets it true.
        /// </summary>
        private void InitializeDumpGeneration()
        {
            try
            {
                if (wineDetector.CheckUnderWine())
                {
                    DumpGenerationEnabled = false;
                    logger.LogInfo("Wine detected. Dump generation disabled.");
                    return;
                }

                if (string.IsNullOrEmpty(DumpPath) || (DumpType == DumpType.None))
                {
                    DumpGenerationEnabled = false;
                    logger.LogInfo("No dump path or dump type specified. Dump generation disabled.");
                    return;
                }

                int thisProcessID = Process.GetCurrentProcess().Id;
                // A rooted path gives its drive, e.g. C:\Dumps\App gives C:\, while a relative
                // path such as dumps gives an empty root and disables dumps.
                var driveName = Path.GetPathRoot(DumpPath);
                if (string.IsNullOrEmpty(driveName))
                {
                    DumpGenerationEnabled = false;
                    logger.LogWarning("Unable to determine the root disk. Dump generation disabled.");
                    return;
                }

                // The disk-space object is bound to the dump path's drive, which
                // DumpGenerationHelper later checks against the registry minimum; the generator is
                // bound to this process ID.
                diskSpaceInfo.Init(driveName);
                dumpGenerator.Init(thisProcessID, registryInfo, logger);

                DumpGenerationEnabled = true;
                logger.LogInfo("Dump generation enabled.");
            }
            catch (Exception ex)
            {
                DumpGenerationEnabled = false;
                logger.LogError("Exception in InitializeDumpGeneration.", ex);
            }
        }

        /// <summary>
        /// On any parse failure the settings fall back to a default instance, so Init continues
        /// with default flags; on a first Init call the error goes to the silent DebugLogger.
        /// </summary>
        private void InitializeUDCSettingsFile()
        {
            try
            {
                var udcSettingsPath = UDCSettingsFileConstants.GetUDCSettingsPath(wineDetector);
                this.udcSettingsFile = this.udcSettingsFileParser.ParseTopLevelSettings(udcSettingsPath);
            }
            catch (Exception ex)
            {
                udcSettingsFile = new UDCSettingsFile();
                logger.LogError("Unable to read settings.json.", ex);
            }
        }

        /// <summary>
        /// Runs on the thread pool: it downloads the web pipeline config named in settings and
        /// parses it into sections. If there is a ServerToPing entry, it asks the status checker
        /// about that server with the settings' MS value; a missing entry or any exception yields
        /// Unknown.
        /// </summary>
        private string GetInternalStatus()
        {
            try
            {
                var uri = new Uri(this.udcSettingsFile.EVRABEX.WebPipelineConfig);
                var webContent = this.webPipelineConfigDownloader.Download(uri);
                var sectionsDictionary = this.webPipelineConfigParser.Parse(webContent);
                if (sectionsDictionary.TryGetValue("ServerToPing", out string serverToPing))
                {
                    return internalStatusChecker.GetInternalStatus(serverToPing, this.udcSettingsFile.UDCCommon.MS);
                }
                return SentryConstants.Unknown;
            }
            catch (Exception ex)
            {
                logger.LogError("Error determining internal status.", ex);
                return SentryConstants.Unknown;
            }
        }

        /// <summary>
        /// A blank user ID leaves the scope's user untouched.
        /// </summary>
        private void ConfigureScope(Scope scope, User user)
        {
            if (!string.IsNullOrWhiteSpace(user.Id))
            {
                scope.User = user;
            }
        }

        /// <summary>
        /// host.os.name gets the bare name and host.os the name with version, e.g. Windows and
        /// Windows 10.0.19045.0.
        /// </summary>
        private void SetOSInfoTags(SentryEvent sentryEvent)
        {
            var os = GetOSName();
            var osInfo = GetOSInfo();
            sentryEvent.SetTag(SentryConstants.OSNameTagKey, os);
            sentryEvent.SetTag(SentryConstants.OSTagKey, osInfo);
            logger.LogInfo($"SetOSInfoTags: {os} {osInfo}");
        }

        private string GetOSName()
        {
            try
            {
                // Wine is checked first so it wins over the platform checks below; any other
                // platform, or an exception, gives Unknown.
                if (this.wineDetector.CheckUnderWine())
                {
                    return "Linux Wine";
                }

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return SentryConstants.WindowsOSName;
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    return "Linux";
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Error in GetOSName.", ex);
            }
            
            return SentryConstants.Unknown;
        }

        private string GetOSInfo()
        {
            try
            {
                // Under Wine the text comes from the Linux NAME and VERSION entries, e.g. Ubuntu
                // and 22.04 give Ubuntu 22.04; a missing entry throws KeyNotFoundException and
                // ends in Unknown.
                return this.wineDetector.CheckUnderWine() ? $"{this.linuxOSInfo.Value["NAME"]} {this.linuxOSInfo.Value["VERSION"]}" : $"{GetOSName()} {Environment.OSVersion.Version}";
            }
            catch (Exception ex)
            {
                logger.LogError("Error in GetOSInfo.", ex);
            }
            
            return SentryConstants.Unknown;
        }

        private void SetErrorReportingAssemblyInfoTags(SentryEvent sentryEvent)
        {
            SetFileInfoTags(sentryEvent, this.errorReportingAssemblyFileInfo.Value, SentryConstants.ErrorReportingAssemblyNameTagKey, SentryConstants.ErrorReportingAssemblyVersionTagKey);
        }

        private void SetProductAssemblyInfoTags(SentryEvent sentryEvent)
        {
            SetFileInfoTags(sentryEvent, this.productAssemblyFileInfo.Value,SentryConstants.ProductAssemblyNameTagKey, SentryConstants.ProductAssemblyVersionTagKey);
        }

        /// <summary>
        /// Only the file name is tagged, so C:\Program Files\App\app.exe is tagged app.exe; a null
        /// fileInfo skips both tags.
        /// </summary>
        private void SetFileInfoTags(SentryEvent sentryEvent, FileVersionInfo fileInfo ,string nameTag, string versionTag)
        {
            if (fileInfo == null)
            {
                logger.LogWarning("Error in SetFileInfoTags: fileInfo parameter is null");
                return;
            }
            try
            {
                var fileName = Path.GetFileName(fileInfo.FileName);
                sentryEvent.SetTag(nameTag, fileName);
                sentryEvent.SetTag(versionTag, fileInfo.FileVersion);
                logger.LogInfo($"SetFileInfoTags: {fileName} {fileInfo.FileVersion}");
            }
            catch (Exception ex)
            {
                logger.LogWarning("Error in SetFileInfoTags.", ex);
            }
        }

        #pragma warning disable CA1416 // Validate platform compatibility
        /// <summary>
        /// Describes the assembly holding this code, not the host process.
        /// </summary>
        private FileVersionInfo GetAssemblyFileVersionInfo()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                if (assembly != null)
                {
                    return FileVersionInfo.GetVersionInfo(assembly.Location);
                }    
                else
                {
                    logger.LogWarning("GetAssemblyFileVersionInfo: GetExecutingAssembly returns null.");
                    return null;
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning("Error in GetAssemblyFileVersionInfo.", ex);
                return null;
            }
        }
        #pragma warning restore CA1416 // Validate platform compatibility

        /// <summary>
        /// Describes the host executable; reading MainModule can throw, which gives null.
        /// </summary>
        private FileVersionInfo GetCurrentProcessVersionInfo()
        {
            try
            {
                return Process.GetCurrentProcess().MainModule.FileVersionInfo;
            }
            catch (Exception ex)
            {
                logger.LogWarning("Error in GetCurrentProcessVersionInfo.", ex);
                return null;
            }
        }

        /// <summary>
        /// Sentry calls this for each event before sending; it always returns the event, so an
        /// exception here only costs tags or the dump, never the event.
        /// </summary>
        private SentryEvent BeforeSendCallback(SentryEvent sentryEvent, Hint hint)
        {
            try
            {
                logger.LogInfo($"Error report generated. id: {sentryEvent.EventId}.");
                // Blocks the sending thread until environment detection ends, which can include
                // the config download.
                var internalStatus = internalStatusTask.GetAwaiter().GetResult();
                // An empty status keeps the Unknown environment set in Init; the Unknown fallback
                // from GetInternalStatus is non-empty and is written as is.
                if (!string.IsNullOrEmpty(internalStatus))
                {
                    sentryEvent.Environment = internalStatus;
                }
                SetOSInfoTags(sentryEvent);
                SetErrorReportingAssemblyInfoTags(sentryEvent);
                SetProductAssemblyInfoTags(sentryEvent);

                if (!this.DumpGenerationEnabled)
                {
                    // Dump generation is disabled. Return event without attaching dump.
                    return sentryEvent;
                }

                // A null event level throws here; the catch then sends the event with its tags but
                // no dump.
                var errorLevel = ErrorLevelHelper.ConvertToErrorLevel(sentryEvent.Level);
                // The helper returns None for levels at or below Error. It picks Full when that
                // was requested or when the machine policy GenerateFullDumps is 1. It returns None
                // when the drive has less free space than the registry minimum.
                var dumpType = DumpGenerationHelper.ShouldGenerateDumpsForDumpType(registryInfo, diskSpaceInfo, errorLevel, DumpType, logger);
                if (dumpType == DumpType.None)
                {
                    logger.LogInfo("Dump generation skipped.");
                    return sentryEvent;
                }
                
                // The dump is named after the event ID and written to the temp folder first.
                var fileName = sentryEvent.EventId.ToString() + ".dmp";
                var tempPath = Path.Combine(Path.GetTempPath(), fileName);
                logger.LogInfo("Generating dump file " + tempPath + ".");
                // WriteDumpTimeout is in seconds, e.g. 30 becomes 30000 ms.
                var writeDumpTimeoutMilliseconds = (int)TimeSpan.FromSeconds(udcSettingsFile.EVRABEX.WriteDumpTimeout).TotalMilliseconds;
                // A failed dump is logged and the event is still sent.
                if (!dumpGenerator.GenerateDump(dumpType, tempPath, writeDumpTimeoutMilliseconds))
                {
                    logger.LogWarning("ERROR generating dump file.");
                    return sentryEvent; // Returning even if dump is not generated, as this is not a catastrophic failure
                }

                // Full dumps are always kept in DumpPath; minidumps only when CacheMinidumpsOnDisk
                // is set.
                var writeToCache = (dumpType == DumpType.Full) || udcSettingsFile.EVRABEX.CacheMinidumpsOnDisk;

                // Move dump to cache if required, else leave in temp.
                var dumpFile = tempPath;
                if (writeToCache)
                {
                    // The directory is created before the move; if the move throws, the catch
                    // sends the event without a dump and the temp file stays.
                    dumpFile = Path.Combine(DumpPath, fileName);
                    Directory.CreateDirectory(DumpPath);
                    File.Move(tempPath, dumpFile);
                    logger.LogInfo($"{dumpType} written to disk {dumpFile}.");
                }
                // Only minidumps are attached; a full dump stays only on disk in DumpPath.
                if (dumpType == DumpType.Minidump)
                {
                    // Attach dump now, it will be cleaned up after it is sent.
                    var attachmentContent = new Helpers.FileAttachmentContent(dumpFile, !writeToCache); // Delete file when it is closed if it is not going to be cached to disk
                    var attachment = new Attachment(AttachmentType.Default, attachmentContent, fileName);
                    // Added to the hint, so it travels with this event only.
                    hint.Attachments.Add(attachment);
                    logger.LogInfo($"Minidump attached {dumpFile}.");
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Error in BeforeSendCallback.", ex);
            }
            return sentryEvent;
        }

    }
}
