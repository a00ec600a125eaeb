using NationalInstruments.ErrorReporting.Helpers;
using NationalInstruments.UDC.Core.Helpers;
using Sentry.Extensibility;

namespace NationalInstruments.ErrorReporting.DumpGeneration
{
    /// <summary>
    /// Initialize must come before GenerateDump. The implementation returns true only when the dump
    /// tool exits with code 0.
    /// </summary>
    internal interface IDumpGenerator
    {
        void Initialize(int processId, IRegistryInfo registryInfo, IDiagnosticLogger logger, IProcessRunner processRunner = null);

        /// <summary>
        /// Run dump generation process with arguments, and save dump to provided path
        /// </summary>
        /// <param name="dumpType">The type of dump that will be created</param>
        /// <param name="dumpFilePath">The file path to create the dump</param>
        /// <param name="timeout">Timeout for dump generation process in seconds</param>
        bool GenerateDump(DumpType dumpType, string dumpFilePath, int timeout);
    }
}
