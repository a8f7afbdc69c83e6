/*
 * Per-device ONVIF settings that add the HTTPS choice, the MAC address, and runtime-only alert and
 * clock state to the base settings, with read and write access by string key. Of these, only
 * UseHttps can be written by key here.
 */
using System;
using System.Text.Json.Serialization;

using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;

namespace Dratavo.IoT.Protocols.Stacks.Onvif
{
    public class OnvifSettings : SettingsNG
    {
        /// <summary>
        /// Excluded from JSON, so it is back at MinValue after each load.
        /// </summary>
        [JsonIgnore]
        public DateTime LastAlertTime { get; set; } = DateTime.MinValue;

        [JsonIgnore]
        public TimeSpan? DeviceTimeDelta { get; set; }

        [JsonPropertyName("UseHttps")]
        public bool UseHttps { get; set; }

        [JsonPropertyName("MacAddr")]
        public string MacAddr { get; set; }

        /// <summary>
        /// Derived from UseHttps on every read, so it has no setter and is not serialized.
        /// </summary>
        [JsonIgnore]
        public string Scheme => this.UseHttps ? "https" : "http";

        public override object GetObjectValue(string key)
        {
            if (key == null)
            {
                return null;
            }

            switch (key)
            {
                case nameof(UseHttps):
                    return this.UseHttps;

                case nameof(Scheme):
                    return this.Scheme;

                case nameof(MacAddr):
                    return this.MacAddr;
            }

            return base.GetObjectValue(key);
        }

        public override bool TrySetValue(string key, string value, bool canAddNewItem = true)
        {
            if (key == null)
            {
                return false;
            }

            switch (key)
            {
                case nameof(UseHttps):
                    // bool.TryParse accepts "true" or "false" in any letter case; any other text
                    // leaves UseHttps unchanged and returns false.
                    if (!bool.TryParse(value, out var useHttps))
                    {
                        return false;
                    }

                    UseHttps = useHttps;
                    break;

                default:
                    // All other keys, MacAddr included, are handled by the base settings.
                    return base.TrySetValue(key, value, canAddNewItem);
            }

            return true;
        }
    }
}
