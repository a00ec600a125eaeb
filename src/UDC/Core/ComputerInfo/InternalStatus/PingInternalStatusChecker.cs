/*
 * Decides whether the machine counts as internal by pinging a given server. A status that is
 * already Internal is kept, and a missing server gives Unknown. Otherwise a successful reply gives
 * Internal and any other outcome gives External. Under Wine, detected through a registry key, it
 * runs the ping command as a process and judges by its exit code; elsewhere it uses the Ping
 * class.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using NationalInstruments.UDC.Core.ComputerInfo.InternalStatus.Internal;
using NationalInstruments.UDC.Core.Helpers;

namespace NationalInstruments.UDC.Core.ComputerInfo.InternalStatus
{
    internal sealed class PingInternalStatusChecker : IInternalStatusChecker
    {
        /// <summary>
        /// Milliseconds; used both as the reply timeout for Ping.Send and as the wait for the ping
        /// process to exit.
        /// </summary>
        private const int PingTimeout = 5000;
        // Our test query for internal vs external FMs is to ping our UPLOAD_SERVER URL, as defined in our config.

        internal PingInternalStatusChecker()
        {
        }

        public string GetInternalStatus(string serverToPing, string currentStatus)
        {
            if (currentStatus == InternalStatusConstants.Internal)
            {
                return InternalStatusConstants.Internal;
            }
            else if (string.IsNullOrEmpty(serverToPing))
            {
                return InternalStatusConstants.Unknown;
            }

            // A new registry adapter and detector are built on each call, so the Wine check is
            // repeated every time.
            var registryAdapter = new RegistryInfo();
            var wineDetector = new WineDetector(registryAdapter);

            IPStatus status;
            if (wineDetector.CheckUnderWine())
            {
                status = ExecuteWinePing(serverToPing);
            }
            else
            {
                status = ExecuteWindowsPing(serverToPing);
            }

            // Unknown, from a ping exception, a rejected host name or a failed or slow ping
            // process, also lands here and yields External.
            if (status != IPStatus.Success)
            {
                return InternalStatusConstants.External;
            }
            return InternalStatusConstants.Internal;
        }

        private static IPStatus ExecuteWindowsPing(string serverToPing)
        {
            using (var pingSender = new Ping())
            {
                try
                {
                    var reply = pingSender.Send(serverToPing, PingTimeout);
                    return reply.Status;
                }
                catch (PingException)
                {
                    // Send wraps network failures such as an unresolvable host in PingException;
                    // other exception types are not caught here.
                    return IPStatus.Unknown;
                }
            }
        }

        private static IPStatus ExecuteWinePing(string serverToPing)
        {
            // Strings that are not a valid DNS name or IP address are rejected before being put
            // into the command-line arguments, so text with spaces cannot add extra options to the
            // ping command.
            if (Uri.CheckHostName(serverToPing) == UriHostNameType.Unknown)
            {
                return IPStatus.Unknown;
            }
            // -n 2 for two frames sent and received.
            var pingStartInfo = new ProcessStartInfo("ping")
            {
                Arguments = $"-n 2 {serverToPing}",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var pingProcess = Process.Start(pingStartInfo))
            {
                // Process.Start can return null, which counts as not exited; WaitForExit returns
                // false if the process is still running when the timeout ends.
                var hasExited = pingProcess?.WaitForExit(PingTimeout) ?? false;
                // Only a zero exit code within the timeout counts as success; anything else maps
                // to Unknown.
                var isExitSuccess = hasExited && pingProcess.ExitCode == 0;
                if (!isExitSuccess)
                {
                    return IPStatus.Unknown;
                }
            }
            return IPStatus.Success;
        }
    }
}
