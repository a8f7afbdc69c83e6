/*
 * Holds MQTT connection options (session, keep-alive, last-will, port, TLS version and
 * certificates) and reads or writes each one by its string name, passing names it does not know to
 * the base Settings class. MqttSettingsConverter builds an MqttSettings from a JSON object. It
 * sends each property through SetToken as a string, except the two certificate properties, which
 * it parses into FileType objects. The converter only reads; writing is turned off.
 */
using System;
using System.Collections.Generic;
using Dratavo.IoT.Common.DataTypes;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;
using System.Reflection;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt
{
    /// <summary>
    ///     MQTT-specific settings extending the common settings.
    /// </summary>
    public class MqttSettings : Settings
    {
        /// <summary>
        /// Neither GetJsonToken nor SetToken has a case for this name, so lookups by this name go
        /// to the base class.
        /// </summary>
        public List<string> ApiIds { get; set; }

        [JsonProperty("CleanSession")]
        public bool CleanSession { get; set; } = true;

        [JsonProperty("CaCertificate")]
        public FileType CaCertificate { get; set; }

        [JsonProperty("Certificate")]
        public FileType Certificate { get; set; }

        [JsonProperty("CertificatePassword")]
        public string CertificatePassword { get; set; }

        [JsonProperty("CaCertificatePassword")]
        public string CaCertificatePassword { get; set; }

        [JsonProperty("DeviceType")]
        public string DeviceType { get; set; }

        [JsonProperty("KeepAlive")]
        public int KeepAlive { get; set; } = 120;

        [JsonProperty("LWT")]
        public string LWT { get; set; }

        [JsonProperty("LWTQOS")]
        public int LWTQOS { get; set; } = 1;

        [JsonProperty("LWTRetainFlag")]
        public bool LWTRetainFlag { get; set; }

        [JsonProperty("LWTTopic")]
        public string LWTTopic { get; set; }

        [JsonProperty("Port")]
        public int Port { get; set; }

        [JsonProperty("TLSVersion")]
        public string TLSVersion { get; set; }

        [JsonProperty("EnableSharedSub")]
        public bool EnableSharedSub { get; set; }

        /// <summary>
        /// Returns the named setting as a JToken through the implicit conversions from string, int
        /// and bool. Names with no case here are answered by the base Settings.
        /// </summary>
        public override JToken GetJsonToken(string name)
        {
            JToken value;

            switch (name)
            {
                case "CaCertificate":
                    // Only the certificate's Content string is exposed, and the null-conditional
                    // yields a null token when no certificate has been set.
                    value = CaCertificate?.Content;
                    break;

                case "Certificate":
                    value = Certificate?.Content;
                    break;

                case "CertificatePassword":
                    value = CertificatePassword;
                    break;

                case "CaCertificatePassword":
                    value = CaCertificatePassword;
                    break;

                case "CleanSession":
                    value = CleanSession;
                    break;

                case "KeepAlive":
                    value = KeepAlive;
                    break;

                case "LWT":
                    value = LWT;
                    break;

                case "LWTQOS":
                    value = LWTQOS;
                    break;

                case "LWTRetainFlag":
                    value = LWTRetainFlag;
                    break;

                case "LWTTopic":
                    value = LWTTopic;
                    break;

                case "Port":
                    value = Port;
                    break;

                case "TLSVersion":
                    value = TLSVersion;
                    break;

                case "DeviceType":
                    value = DeviceType;
                    break;

                default:
                    value = base.GetJsonToken(name);
                    break;
            }
            return value;
        }

        /// <summary>
        /// Stores a string value into the named setting. String fields are assigned as given. Bool
        /// and int fields use TryParse, so unparsable text keeps the current value:
        /// SetToken("KeepAlive", "abc") leaves the default 120. The two certificate names have no
        /// case here and go to the base.
        /// </summary>
        public override bool SetToken(string name, string value)
        {
            bool boolResult;
            int intResult;
            switch (name)
            {
                case "DeviceType":
                    DeviceType = value;
                    break;

                case "CertificatePassword":
                    CertificatePassword = value;
                    break;

                case "CaCertificatePassword":
                    CaCertificatePassword = value;
                    break;

                // bool.TryParse accepts "true" or "False" in any letter case, but "1" or "yes"
                // fail and leave CleanSession unchanged.
                case "CleanSession":
                    if (bool.TryParse(value, out boolResult))
                        {
                        CleanSession = boolResult;
                    }

                    break;

                case "KeepAlive":
                    if (int.TryParse(value, out intResult))
                    {
                        KeepAlive = intResult;
                    }

                    break;

                case "LWT":
                    LWT = value;
                    break;

                // Any integer is stored, because the value is not checked against a range.
                case "LWTQOS":
                    if (int.TryParse(value, out intResult))
                    {
                        LWTQOS = intResult;
                    }

                    break;

                case "LWTRetainFlag":
                    if (bool.TryParse(value, out boolResult))
                    {
                        LWTRetainFlag = boolResult;
                    }

                    break;

                case "LWTTopic":
                    LWTTopic = value;
                    break;

                case "Port":
                    if (int.TryParse(value, out intResult))
                    {
                        Port = intResult;
                    }

                    break;

                case "TLSVersion":
                    TLSVersion = value;
                    break;
                default:
                    return base.SetToken(name, value);
            }
            // Names handled above return true even when their value failed to parse. Only the base
            // class decides the result for other names.
            return true;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }

    /// <summary>
    /// Lets Json.NET build MqttSettings from JSON through SetToken, so values in JSON strings or
    /// numbers end up in the typed properties.
    /// </summary>
    internal class MqttSettingsConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MqttSettings);
        }

        /// <summary>
        /// Returns null for a JSON null, and also for any token other than an object. For an object
        /// it starts from a new MqttSettings, so any property missing from the JSON keeps its
        /// default (CleanSession true, KeepAlive 120, LWTQOS 1). The existingValue argument is
        /// ignored.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            MqttSettings result = null;

            if (reader.TokenType == JsonToken.StartObject)
            {
                var jsonObj = JObject.Load(reader);
                result = new MqttSettings();
                foreach (var prop in jsonObj.Properties())
                {
                    if (prop.Name == nameof(MqttSettings.CaCertificate))
                    {
                        result.CaCertificate = TryGetCert(nameof(MqttSettings.CaCertificate), jsonObj);
                    }
                    else if (prop.Name == nameof(MqttSettings.Certificate))
                    {
                        result.Certificate = TryGetCert(nameof(MqttSettings.Certificate), jsonObj);
                    }
                    else
                    {
                        // JValue.ToString gives the raw text, for example "True" for a boolean or
                        // "1883" for a number, and SetToken then parses it back. Blank values are
                        // skipped, so an empty string never overwrites a default.
                        var value = prop.Value.ToString();
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            result.SetToken(prop.Name, value);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Expects an object with name, type, content, size and hash members. It returns null when
        /// the property has no child values, for example a JSON null or {}, or when size is not a
        /// positive integer. For example, size 0 gives null and size 2048 gives a FileType of that
        /// size.
        /// </summary>
        private static FileType TryGetCert(string filePropertyName, JObject jsonObj)
        {
            if (!jsonObj[filePropertyName].HasValues)
            {
                return null;
            }

            if (int.TryParse(jsonObj[filePropertyName]["size"].ToString(), out var size)
                && size > 0)
            {
                return new FileType(
                    jsonObj[filePropertyName]["name"]?.ToString(),
                    jsonObj[filePropertyName]["type"]?.ToString(),
                    jsonObj[filePropertyName]["content"]?.ToString(),
                    size,
                    jsonObj[filePropertyName]["hash"]?.ToString());
            }

            return null;
        }

        /// <summary>
        /// With CanWrite false, Json.NET does not call this converter when writing and serializes
        /// MqttSettings its own way, so WriteJson is not reached through the serializer.
        /// </summary>
        public override bool CanWrite => false;
        public override bool CanRead => true;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
