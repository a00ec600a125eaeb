/*
 * Declares parsing a configuration blob string into a sequence of web pipeline configuration
 * settings.
 */
using System.Collections.Generic;

namespace NationalInstruments.UDC.Core.Configuration.WebPipelineConfiguration.Internal
{
    internal interface IWebPipelineConfigurationParser
    {
        IEnumerable<WebPipelineConfigurationSetting> Parse(string configurationBlob);
    }
}
