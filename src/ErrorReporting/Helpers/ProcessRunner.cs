/*
 * Starts an external program and waits up to the given number of milliseconds for it to exit, then
 * returns its exit code. A blank path, a missing file or a timeout all return -1, and a blank path
 * or missing file means nothing is started. A nonzero exit code is logged as a warning and still
 * returned.
 */
using System.Diagnostics;
using System.IO;
using Sentry.Extensibility;

namespace NationalInstruments.ErrorReporting.Helpers
{
    internal sealed class ProcessRunner : IProcessRunner
    {
        private readonly IDiagnosticLogger _logger;
        public ProcessRunner(IDiagnosticLogger logger)
        {
            _logger = logger;
        }

        public int RunProcess(ProcessStartInfo processStartInfo, int timeout)
        {
            int exitCode = -1;

            // Validate exe path
            if (string.IsNullOrWhiteSpace(processStartInfo.FileName))
            {
                _logger.LogWarning("ProcessRunner: EXE path not specified.");
                return exitCode;
            }

            if (!File.Exists(processStartInfo.FileName))
            {
                _logger.LogWarning("ProcessRunner: Unable to find EXE " + processStartInfo.FileName + ".");
                return exitCode;
            }

            _logger.LogInfo("ProcessRunner: Executing " + processStartInfo.FileName + " " + processStartInfo.Arguments);
            using (var process = Process.Start(processStartInfo))
            {
                // For example, a timeout of 25000 waits 25 seconds; false means the process has
                // not exited, so exitCode stays -1.
                if (!process.WaitForExit(timeout))
                {
                    _logger.LogWarning("ProcessRunner: Timeout waiting for " + Path.GetFileName(processStartInfo.FileName) + " to finish.");
                }
                else
                {
                    exitCode = process.ExitCode;
                    if (exitCode != 0)
                    {
                        _logger.LogWarning(string.Format("{0}: {1} returned an error exit code {2}.", nameof(ProcessRunner), Path.GetFileName(processStartInfo.FileName), exitCode));
                    }
                }

                return exitCode;
            }
        }
    }
}
