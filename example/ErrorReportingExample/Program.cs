/*
 * Runs the library once from the command line. It initializes the static ErrorReporter with a DSN,
 * a mini-dump type and a dump folder, then prints its state and sets a tag. It then reports one
 * caught exception at Fatal level and one message without an exception, and flushes before
 * exiting.
 */
using System;
using NationalInstruments.ErrorReporting;

namespace ErrorReportingExample
{
    /// <summary>
    /// Reports one handled exception and one message through the public ErrorReporter API.
    /// Usage: ErrorReportingExample.exe DSN DUMP_FOLDER [--debug]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: ErrorReportingExample.exe DSN DUMP_FOLDER [--debug]");
                // Exit code 2 means too few arguments, and nothing has been initialized at that
                // point.
                return 2;
            }

            string dsn = args[0];
            string dumpFolder = args[1];
            // Only an exact third argument of --debug turns debugging on; any other text leaves it
            // off.
            bool debug = args.Length > 2 && args[2] == "--debug";

            ErrorReporter.Initialize("ErrorReportingExample", "1.0.0", dsn, DumpType.MiniDump, dumpFolder, debug);
            Console.WriteLine("IsInitialized: " + ErrorReporter.IsInitialized());
            Console.WriteLine("DumpType: " + ErrorReporter.DumpType);
            Console.WriteLine("DumpPath: " + ErrorReporter.DumpPath);

            ErrorReporter.SetStringTag("example.tag", "example-value");

            try
            {
                throw new InvalidOperationException("Something went wrong in the example.");
            }
            catch (Exception e)
            {
                ErrorReporter.CaptureException(e, ErrorLevel.Fatal, "EXAMPLE-0001", "The example caught an exception.");
            }

            ErrorReporter.CaptureException(null, ErrorLevel.Error, "", "The example reports a message without an exception.");

            // Flush runs before returning, so queued reports are handed off while the process
            // still runs.
            ErrorReporter.Flush();
            return 0;
        }
    }
}
