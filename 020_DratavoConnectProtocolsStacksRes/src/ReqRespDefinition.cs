using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Dratavo.Connect.Protocols.Stacks.Base.JsonParser;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities
{
    /// <summary>
    /// One request/response message definition, loaded from configuration.
    /// </summary>
    public class ReqRespDefinition : IExtractDevicesJsonConfig
    {
        public string Name { get; set; }
        public RequestType RequestType { get; set; }
        public string Verb { get; set; }
        public string ServiceMessageDefinitionName { get; set; }
        // this definition will be used if a successful response is received
        public string SuccessResponseMessageId { get; set; } = "Success";
        public InputType InputType { get; set; }
        public string DeviceIdPath { get; set; }
        public string DeviceTypePath { get; set; }
        public string ApiDeviceIdPath { get; set; }
        /// <summary>
        /// This will be used when normal resolution fails
        /// </summary>
        public string DefaultDeviceType { get; set; }

        /// <summary>
        /// It fallback path is specified it will be used when the main devicetype path resolution fails (no value in json response)
        /// </summary>
        public string FallbackDeviceTypePath { get; set; } = "";

        public RequestProcessingFlag RequestProcessing { get; set; }
        public RestResponse Response { get; set; }
        public string UrlTemplate { get; set; }
        public List<string> UrlTemplateSet { get; set; }
        public Dictionary<string, string> UrlParams { get; set; }
        public Dictionary<string, string> HeaderParams { get; set; }
        public string PayloadTemplate { get; set; }
        public string PayloadContentType { get; set; } = "application/json";
        public Dictionary<string, string> PayloadParams { get; set; }
        public Dictionary<string, string> ETLParams { get; set; }
        public HashSet<string> EventIdFilter { get; set; }
        public PayloadHandlingFlag PayloadHandlingFlag { get; set; } = PayloadHandlingFlag.IgnoreMissingFields;
        public bool IsBatchable { get; set; }

        public string DeviceTypeFormatter { get; set; }
        [XmlIgnore] string _deviceTypeExtractorRegex;
        /// <summary>
        /// Setting a non-empty pattern compiles DeviceTypeRegex once, instead of building it on
        /// every formatting call. An empty value leaves any earlier regex in place.
        /// </summary>
        public string DeviceTypeExtractorRegex
        {
            get => _deviceTypeExtractorRegex;
            set
            {
                _deviceTypeExtractorRegex = value;
                //Due to a limitation of transform we need to optimise to not new the regex each time when required
                // This quick solution creates the compiled regex circa 2million times in a stress test it takes 4200ms to create regex including extraneous Match cost
                //When precomuted the extrapolated time is 160ms
                if (!string.IsNullOrEmpty(value))
                {
                    // The one-second timeout bounds each match; a timeout throws
                    // RegexMatchTimeoutException from FormatDeviceType.
                    DeviceTypeRegex = new Regex(DeviceTypeExtractorRegex, RegexOptions.Compiled, TimeSpan.FromSeconds(1));
                }
            }
        } 

        [XmlIgnore]
        private Regex DeviceTypeRegex { get; set; }

        /// <summary>
        /// Takes group 1 of the regex when it matches, otherwise the input unchanged, and then
        /// applies the formatter. For example, with pattern "^(\w+)-" and formatter "Dev_{0}",
        /// "X200-A" becomes "Dev_X200".
        /// </summary>
        public Func<string, string> FormatDeviceType
        {
            get
            {
                return deviceModel =>
                {
                    var model = deviceModel;
                    if (DeviceTypeRegex is not null)
                    {
                        // Throws if deviceModel is null while a regex is set.
                        var match = DeviceTypeRegex.Match(deviceModel);
                        if (match.Success && match.Groups[1].Success)
                            model = match.Groups[1].Value;
                    }

                    if (DeviceTypeFormatter is not null)
                        return string.Format(DeviceTypeFormatter, model);

                    return model;
                };
            }
        }


        /// <summary>
        /// Verbs match case-sensitively; an unknown verb gives null.
        /// </summary>
        public HttpMethod GetHttpMethod()
        {
            switch (Verb)
            {
                case "GET":
                    return HttpMethod.Get;
                case "PUT":
                    return HttpMethod.Put;
                case "POST":
                    return HttpMethod.Post;
                case "DELETE":
                    return HttpMethod.Delete;
                default:
                    return null;
            }
        }
    }

}
