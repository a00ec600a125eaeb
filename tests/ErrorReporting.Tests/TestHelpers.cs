using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using NationalInstruments.ErrorReporting.Configuration;
using Newtonsoft.Json.Linq;
using Xunit;

// Sentry's static hub, the registry and the temp folder are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NationalInstruments.ErrorReporting.Tests
{
    /// <summary>
    /// A loopback HttpListener that stands in for both the Sentry server (it keeps the event and
    /// attachment items of each envelope) and the web pipeline config server (a GET answers Body).
    /// </summary>
    internal sealed class Listener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public Listener()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; }
        public string Dsn => $"http://key@127.0.0.1:{Port}/1";
        public string ConfigUrl => $"http://127.0.0.1:{Port}/routing/api/CEIP-3.json";
        public string Body { get; set; }
        public int Status { get; set; } = 200;
        public int DelayMs { get; set; }
        public List<JObject> Events { get; } = new List<JObject>();
        public List<JObject> Attachments { get; } = new List<JObject>();

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); } catch (Exception) { return; }
                try
                {
                    if (context.Request.HttpMethod == "POST")
                    {
                        Stream body = context.Request.InputStream;
                        if (context.Request.Headers["Content-Encoding"] == "gzip")
                        {
                            body = new GZipStream(body, CompressionMode.Decompress);
                        }
                        var buffer = new MemoryStream();
                        body.CopyTo(buffer);
                        Read(buffer.ToArray());
                        context.Response.StatusCode = 200;
                    }
                    else
                    {
                        Thread.Sleep(DelayMs);
                        context.Response.StatusCode = Body == null ? 404 : Status;
                        byte[] bytes = Encoding.UTF8.GetBytes(Body ?? "");
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// An envelope is a header line, then per item a header line and a payload of the given length.
        /// </summary>
        private void Read(byte[] envelope)
        {
            int position = Array.IndexOf(envelope, (byte)'\n') + 1;
            while (position > 0 && position < envelope.Length)
            {
                int end = Array.IndexOf(envelope, (byte)'\n', position);
                var header = JObject.Parse(Encoding.UTF8.GetString(envelope, position, end - position));
                int length = (int)header["length"];
                string payload = Encoding.UTF8.GetString(envelope, end + 1, length);
                position = end + 1 + length + 1;
                lock (Events)
                {
                    if ((string)header["type"] == "event") Events.Add(JObject.Parse(payload));
                    if ((string)header["type"] == "attachment") Attachments.Add(header);
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    /// <summary>
    /// Lets a test choose the settings file: the library's own parser reads this file instead of
    /// the machine's settings.json.
    /// </summary>
    internal sealed class SettingsFile : IUDCSettingsFileParser
    {
        private readonly string _json;

        public SettingsFile(string json)
        {
            _json = json;
        }

        public UDCSettingsFile ParseTopLevelSettings(string settingsPath)
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, _json);
                return new UDCSettingsFileParser().ParseTopLevelSettings(path);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }

    /// <summary>
    /// Sets registry values under HKEY_LOCAL_MACHINE and puts back what was there on Dispose.
    /// </summary>
    internal sealed class RegistryValues : IDisposable
    {
        private readonly List<Action> _undo = new List<Action>();

        public RegistryValues Set(string path, string name, string value)
        {
            // The outermost key that this call creates, if any, is removed again as a whole.
            string[] parts = path.Split('\\');
            string created = Enumerable.Range(1, parts.Length).Select(n => string.Join("\\", parts.Take(n)))
                .FirstOrDefault(prefix => Registry.LocalMachine.OpenSubKey(prefix) == null);
            using (var key = Registry.LocalMachine.CreateSubKey(path))
            {
                object old = key.GetValue(name);
                key.SetValue(name, value);
                _undo.Add(created != null
                    ? () => Registry.LocalMachine.DeleteSubKeyTree(created, false)
                    : () => { using (var k = Registry.LocalMachine.CreateSubKey(path)) { if (old == null) k.DeleteValue(name, false); else k.SetValue(name, old); } });
            }
            return this;
        }

        public void Dispose()
        {
            _undo.Reverse();
            _undo.ForEach(undo => undo());
        }
    }

    internal static class Reporter
    {
        /// <summary>
        /// Starts ErrorReporter with a fresh ErrorReportingInternal whose settings point the web
        /// pipeline config at the listener; extraSettings are added to the EVRABEX section.
        /// </summary>
        public static void Start(Listener listener, string extraSettings = "", string udcCommon = "{}",
            string productName = "Product", string productVersion = "1.0", DumpType dumpType = DumpType.None, string dumpPath = "", bool debug = false)
        {
            var settings = new SettingsFile($"{{ \"UDCCommon\": {udcCommon}, \"EVRABEX\": {{ \"WebPipelineConfiguration\": \"{listener.ConfigUrl}\" {extraSettings} }} }}");
            var wrapper = new ErrorReportingInternal(debug, udcSettingsFileParser: settings);
            ErrorReporter.Initialize(productName, productVersion, wrapper, listener.Dsn, dumpType, dumpPath);
        }

        public static JObject Tags(JObject sentryEvent) => (JObject)sentryEvent["tags"] ?? new JObject();
    }
}
