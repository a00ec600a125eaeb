/*
 * Turns a JSON configuration document into a flat list of settings, each a key and value with an
 * optional product name. The CommonSettings section is required and must hold every required key,
 * while ProductSpecificSettings and UDCVersionSpecificCommonSettings are optional. Settings from
 * the version block whose key equals this assembly's version replace common settings with the same
 * key. The TryGetValue extension then finds a key by first match in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NationalInstruments.UDC.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.UDC.Core.Configuration.WebPipelineConfiguration.Internal
{
    /// <summary>
    /// A setting with no product is a common one; product-specific settings carry the product name
    /// taken from the JSON.
    /// </summary>
    internal struct WebPipelineConfigurationSetting : IEquatable<WebPipelineConfigurationSetting>
    {
        public WebPipelineConfigurationSetting(string product, string key, string value)
        {
            Product = product;
            Value = value;
            Key = key;
        }

        public WebPipelineConfigurationSetting(string key, string value)
        {
            Product = null;
            Value = value;
            Key = key;
        }

        public bool IsCommonSetting => Product == null;

        public string Product { get; }

        public string Key { get; }

        public string Value { get; }

        public static bool operator ==(WebPipelineConfigurationSetting setting1, WebPipelineConfigurationSetting setting2)
        {
            return setting1.Equals(setting2);
        }

        public static bool operator !=(WebPipelineConfigurationSetting setting1, WebPipelineConfigurationSetting setting2)
        {
            return !(setting1 == setting2);
        }

        public override bool Equals(object obj)
        {
            return obj is WebPipelineConfigurationSetting && Equals((WebPipelineConfigurationSetting) obj);
        }

        public bool Equals(WebPipelineConfigurationSetting other)
        {
            return IsCommonSetting == other.IsCommonSetting && Product == other.Product && Value == other.Value;
        }

        public override int GetHashCode()
        {
            // The nullable overload turns a null product or value hash into 0, so common settings
            // and null values hash without error.
            return HashCodeHelper.CombineHashCodes(HashCodeHelper.CombineHashCodes(IsCommonSetting.GetHashCode(),
                Product?.GetHashCode()), Value?.GetHashCode());
        }
    }

    internal static class WebPipelineConfigurationSettingExtensions
    {
        public static bool TryGetValue(this IEnumerable<WebPipelineConfigurationSetting> settings, string key,
            out string value)
        {
            // Take(1) stops at the first setting with the key, in list order, whatever its
            // product; with no match the value is null and the result is false.
            var matchedSettings = settings.Where(setting => setting.Key == key).Take(1).ToList();
            value = matchedSettings.Count > 0 ? matchedSettings[0].Value : null;
            return matchedSettings.Count > 0;
        }
    }

    internal sealed class WebPipelineConfigurationParser : IWebPipelineConfigurationParser
    {
        internal const string CommonSettingsJsonKey = "CommonSettings";
        internal const string ProductSpecificSettingsJsonKey = "ProductSpecificSettings";
        internal const string UDCVersionSpecificCommonSettingsJsonKey = "UDCVersionSpecificCommonSettings";

        /// <summary>
        /// Only the upload server key is required; ParseCommonSettings throws if it is absent.
        /// </summary>
        internal static IEnumerable<String> RequiredCommonSettingsKeys { get; } =
            new List<string>()
            {
                ConfigurationConstants.UploadServer,
            };

        public IEnumerable<WebPipelineConfigurationSetting> Parse(string configurationBlob)
        {
            var settings = new List<WebPipelineConfigurationSetting>();
            // JObject.Parse throws on invalid JSON or on a root that is not an object.
            var parsedConfiguration = JObject.Parse(configurationBlob).Root.ToObject<Dictionary<string, JToken>>();

            settings.AddRange(ParseCommonSettings(parsedConfiguration));
            settings.AddRange(ParseProductSpecificSettings(parsedConfiguration));
            var versionSpecificSettings = ParseUDCVersionSpecificSettings(parsedConfiguration);

            // For each version setting, common settings with the same key are dropped before the
            // version settings are appended at the end, so the version value wins. Example:
            // CommonSettings with UploadServer a and a matching version block with UploadServer b
            // leaves only b among common entries. Product-specific settings with that key stay.
            foreach (var versionSpecificSetting in versionSpecificSettings)
            {
                settings.RemoveAll(setting => setting.IsCommonSetting && setting.Key == versionSpecificSetting.Key);
            }
            settings.AddRange(versionSpecificSettings);

            return settings;
        }

        private IEnumerable<WebPipelineConfigurationSetting> ParseCommonSettings(
            Dictionary<string, JToken> parsedConfiguration)
        {
            var settings = new List<WebPipelineConfigurationSetting>();

            Dictionary<string, string> parsedCommonSettings = null;
            // The section is mandatory: without it parsing fails with ArgumentException rather
            // than returning an empty list.
            if (parsedConfiguration.TryGetValue(CommonSettingsJsonKey, out var commonSettings))
            {
                parsedCommonSettings = commonSettings.ToObject<Dictionary<string, string>>();
            }
            else
            {
                throw new ArgumentException($"The parsed config did not contain {CommonSettingsJsonKey}.");
            }

            foreach (var setting in parsedCommonSettings)
            {
                settings.Add(new WebPipelineConfigurationSetting(setting.Key, setting.Value));
            }

            // The check runs after all common settings are collected, so a required key may appear
            // anywhere in the section.
            foreach (var requiredKey in RequiredCommonSettingsKeys)
            {
                if (settings.Where(setting => requiredKey == setting.Key).Any() == false)
                {
                    throw new ArgumentException($"Web pipeline config did not contain {requiredKey}.");
                }
            }

            return settings;
        }

        private IEnumerable<WebPipelineConfigurationSetting> ParseProductSpecificSettings(
            Dictionary<string, JToken> parsedConfiguration)
        {
            var settings = new List<WebPipelineConfigurationSetting>();
            // A missing product section is allowed and contributes nothing.
            if (parsedConfiguration.TryGetValue(ProductSpecificSettingsJsonKey, out var productSpecificSettings))
            {
                var products = productSpecificSettings.ToObject<Dictionary<string, JToken>>();
                foreach (var product in products)
                {
                    var productSettings = product.Value.ToObject<Dictionary<string, JToken>>();
                    foreach (var setting in productSettings)
                    {
                        // Only string values are kept; numbers, booleans, nulls, arrays and nested
                        // objects under a product are skipped without error.
                        if (setting.Value.Type == JTokenType.String)
                        {
                            settings.Add(new WebPipelineConfigurationSetting(product.Key, setting.Key,
                                setting.Value.ToString()));
                        }
                    }
                }
            }
            return settings;
        }

        private IEnumerable<WebPipelineConfigurationSetting> ParseUDCVersionSpecificSettings(
            Dictionary<string, JToken> parsedConfiguration)
        {
            var settings = new List<WebPipelineConfigurationSetting>();
            // The version string has the form major.minor.build.revision, and block keys must
            // match it exactly, so a key "1.2" does not match version 1.2.0.0.
            var executingAssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            if (parsedConfiguration.TryGetValue(UDCVersionSpecificCommonSettingsJsonKey, out var productSpecificSettings))
            {
                var udcBinaryVersions = productSpecificSettings.ToObject<Dictionary<string, JToken>>();
                foreach (var udcBinaryVersion in udcBinaryVersions)
                {
                    if (udcBinaryVersion.Key == executingAssemblyVersion)
                    {
                        var versionSettings = udcBinaryVersion.Value.ToObject<Dictionary<string, string>>();
                        foreach (var versionSetting in versionSettings)
                        {
                            if (versionSetting.Key != ConfigurationConstants.WebPipelineKillSwitchName)
                            {
                                settings.Add(new WebPipelineConfigurationSetting(versionSetting.Key,
                                    versionSetting.Value));
                            }
                            else
                            {
                                settings.Add(new WebPipelineConfigurationSetting(
                                    versionSetting.Key + executingAssemblyVersion, versionSetting.Value));
                            }
                            
                        }
                    }
                }
            }
            return settings;
        }
    }
}
