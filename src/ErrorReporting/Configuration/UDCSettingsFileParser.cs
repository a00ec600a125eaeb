/*
 * Reads a settings file as JSON text and deserializes it with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System.IO;

namespace NationalInstruments.ErrorReporting.Configuration
{
    internal sealed class UDCSettingsFileParser : IUDCSettingsFileParser
    {
        public UDCSettingsFile ParseTopLevelSettings(string filePath)
        {
            // A JSON null literal deserializes to null, which falls back to default settings.
            return JsonConvert.DeserializeObject<UDCSettingsFile>(File.ReadAllText(filePath))
                ?? new UDCSettingsFile();
        }
    }
}
