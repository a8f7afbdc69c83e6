/*
 * Describes one REST message: its verb and request type, URL, header and payload templates with
 * their parameter maps, the expected response, and the paths where device ids and types are found.
 * Device types read from a model string go through FormatDeviceType, which applies an optional
 * regex set through DeviceTypeExtractorRegex and then an optional format string. GetHttpMethod
 * maps the verb text to an HttpMethod.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Dratavo.IoT.Protocols.Stacks.Base.JsonParser;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public class ReqRespDefinition : IExtractDevicesJsonConfig
    {
        public string Name { get; set; }

        public RequestType RequestType { get; set; }

        public string Verb { get; set; }

        public string ServiceMessageDefinitionName { get; set; }

        public InputType InputType { get; set; }

        public string DeviceIdPath { get; set; }

        public string DeviceTypePath { get; set; }

        public string ApiDeviceIdPath { get; set; }

        public string DefaultDeviceType { get; set; }

        [XmlIgnore]
        private string _deviceTypeExtractorRegex;

        public string SuccessResponseMessageId { get; set; } = "Success";

        public RequestProcessingFlag RequestProcessing { get; set; }

        public RestResponse Response { get; set; }

        public string UrlTemplate { get; set; }

        public List<string> UrlTemplateSet { get; set; }

        public Dictionary<string, string> UrlParams { get; set; }

        public Dictionary<string, string> HeaderParams { get; set; }

        public string PayloadTemplate { get; set; }

        public Dictionary<string, string> PayloadParams { get; set; }

        public Dictionary<string, string> ETLParams { get; set; }

        public string PayloadContentType { get; set; } = "application/json";

        public PayloadHandlingFlag PayloadHandlingFlag { get; set; } = PayloadHandlingFlag.Url;

        public HashSet<string> EventIdFilter { get; set; }

        public bool IsBatchable { get; set; }

        public string DeviceTypeFormatter { get; set; }

        /// <summary>
        /// The setter compiles the pattern once, with a one-second match timeout; a null or empty
        /// value only changes the stored text and leaves any earlier compiled regex in use.
        /// </summary>
        public string DeviceTypeExtractorRegex
        {
            get => _deviceTypeExtractorRegex;
            set
            {
                _deviceTypeExtractorRegex = value;
                if (!string.IsNullOrEmpty(value))
                {
                    DeviceTypeRegex = new Regex(DeviceTypeExtractorRegex, RegexOptions.Compiled, System.TimeSpan.FromSeconds(1));
                }
            }
        }

        public string FallbackDeviceTypePath { get; set; } = "";

        [XmlIgnore]
        private Regex DeviceTypeRegex { get; set; }

        /// <summary>
        /// Capture group 1 replaces the model only when the regex matches and that group took part;
        /// otherwise the model is kept. For example, with pattern ^(\w+)-\d+$ and formatter
        /// "Type_{0}", "ABC-123" becomes "Type_ABC" while "XYZ" becomes "Type_XYZ". A match that
        /// runs longer than one second throws RegexMatchTimeoutException.
        /// </summary>
        public string FormatDeviceType(string deviceModel)
        {
            var deviceType = deviceModel;
            if (DeviceTypeRegex != null)
            {
                var m = DeviceTypeRegex.Match(deviceModel);
                if (m.Success && m.Groups[1].Success)
                {
                    deviceType = m.Groups[1].Value;
                }
            }

            return DeviceTypeFormatter != null ? string.Format(DeviceTypeFormatter, deviceType) : deviceType;
        }

        /// <summary>
        /// Matching is case-sensitive, so any verb other than the four upper-case names gives null.
        /// </summary>
        public HttpMethod GetHttpMethod()
        {
            return Verb switch
            {
                "GET" => HttpMethod.Get,
                "PUT" => HttpMethod.Put,
                "POST" => HttpMethod.Post,
                "DELETE" => HttpMethod.Delete,
                _ => null
            };
        }
    }
}
