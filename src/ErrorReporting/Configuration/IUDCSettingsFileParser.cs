/*
 * Declares the contract for turning a settings file path into a UDCSettingsFile.
 */
namespace NationalInstruments.ErrorReporting.Configuration
{
    internal interface IUDCSettingsFileParser
    {
        UDCSettingsFile ParseTopLevelSettings(string settingsPath);
    }
}
