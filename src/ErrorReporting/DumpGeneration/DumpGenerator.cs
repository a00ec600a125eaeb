/*
 * Writes a dump of one process by running an external dump generator tool whose path is read from
 * the registry. Initialize must be called first: it stores the process id, registry reader and
 * logger, and picks a process runner. GenerateDump then builds the command line and reports
 * success when the tool exits with code 0.
 */
using Microsoft.Win32;
using NationalInstruments.ErrorReporting.Helpers;
using NationalInstruments.UDC.Core.Helpers;
using Sentry.Extensibility;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace NationalInstruments.ErrorReporting.DumpGeneration
{
    internal sealed class DumpGenerator : IDumpGenerator
    {
        private int _processId;
        private IRegistryInfo _registryInfo;
        private IDiagnosticLogger _logger;
        private Lazy<string> _dumpGeneratorPath;
        private IProcessRunner _processRunner;

        public void Initialize(int processId, IRegistryInfo registryInfo, IDiagnosticLogger logger, IProcessRunner processRunner = null)
        {
            _processId = processId;
            _registryInfo = registryInfo;
            _logger = logger;
            // The tool path is looked up once, on the first dump request, and then cached; a
            // failed lookup caches an empty path.
            _dumpGeneratorPath = new Lazy<string>(GetDumpGeneratorPath);
            // Without an injected runner, a ProcessRunner that uses the same logger is created.
            _processRunner = processRunner ?? new ProcessRunner(_logger);
        }

        public bool GenerateDump(DumpType dumpType, string dumpFilePath, int timeout)
        {
            ProcessStartInfo processStartInfo = CreateProcessStartInfo(dumpType, dumpFilePath);
            return _processRunner.RunProcess(processStartInfo, timeout) == 0;
        }

        private ProcessStartInfo CreateProcessStartInfo(DumpType dumpType, string dumpFilePath)
        {
            // For process 1234 and path C:\d\x.dmp this builds --process-id 1234 --output
            // "C:\d\x.dmp", and the quotes keep a path with spaces as one argument.
            var arguments = new List<string>()
            {
                "--process-id",
                $"{_processId}",
                "--output",
                $"\"{dumpFilePath}\"",
            };
            // Only full dumps pass a type, here "--type Full"; a MiniDump request adds nothing.
            if (dumpType == DumpType.Full)
            {
                arguments.Add("--type");
                arguments.Add($"{DumpType.Full}");
            }

            return new ProcessStartInfo
            {
                FileName = _dumpGeneratorPath.Value,
                Arguments = string.Join(" ", arguments),
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
            };
        }

        private string GetDumpGeneratorPath()
        {
            try
            {
                return _registryInfo.GetRegistryValue(
                    Registry.LocalMachine,
                    DumpGenerationConstants.EVRABEXCommonRegistryPath,
                    DumpGenerationConstants.DumpGeneratorPathKey);
            }
            catch (Exception e)
            {
                _logger.LogError("Error in GetDumpGeneratorPath.", e);
            }

            return string.Empty;
        }
    }
}
