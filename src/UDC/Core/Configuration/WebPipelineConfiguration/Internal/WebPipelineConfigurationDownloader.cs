/*
 * Fetches a configuration document over HTTP with a fixed timeout and returns its body as a
 * string, blocking on the asynchronous calls. A non-success status code raises
 * HttpRequestException, a timeout surfaces as TimeoutException, and other failures rethrow the
 * underlying exception.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace NationalInstruments.UDC.Core.Configuration.WebPipelineConfiguration.Internal
{
    internal sealed class WebPipelineConfigurationDownloader : IWebPipelineConfigurationDownloader
    {
        private readonly TimeSpan _timeout;

        public WebPipelineConfigurationDownloader() : this(TimeSpan.FromSeconds(30))
        {
        }

        /// <summary>
        /// Constructor used for Testing with customized timeout
        /// </summary>
        public WebPipelineConfigurationDownloader(TimeSpan timeout)
        {
            _timeout = timeout;
        }

        public string Download(Uri configurationUrl)
        {
            using (var httpClient = new HttpClient())
            {
                try
                {
                    httpClient.Timeout = _timeout;
                    // Blocking with .Result wraps any failure in AggregateException, which the
                    // catch below unwraps.
                    var response = httpClient.GetAsync(configurationUrl).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        return response.Content.ReadAsStringAsync().Result;
                    }
                    // Thrown inside the try but not an AggregateException, so it passes through
                    // the catch unchanged.
                    throw new HttpRequestException($"Config download got failure status code {response.StatusCode}.");
                }
                catch (AggregateException e)
                {
                    // HttpClient reports its own timeout as a cancelled task, so that case becomes
                    // TimeoutException.
                    if (e.InnerException is TaskCanceledException)
                    {
                        throw new TimeoutException();
                    }
                    throw e.InnerException;
                }
            }
        }
    }
}
