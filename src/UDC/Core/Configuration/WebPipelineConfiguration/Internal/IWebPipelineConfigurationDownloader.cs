/*
 * Declares fetching a web pipeline configuration as text from a URL.
 */
using System;

namespace NationalInstruments.UDC.Core.Configuration.WebPipelineConfiguration.Internal
{
    internal interface IWebPipelineConfigurationDownloader
    {
        string Download(Uri configurationUrl);
    }
}
