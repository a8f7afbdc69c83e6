/*
 * Holds the settings for one REST request and its response as a plain object with public setters,
 * and has no logic of its own.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public class ReqRespDefinition
    {
        public string Name { get; set; }
        public RequestType RequestType { get; set; }
        public string Verb { get; set; }
        public string ServiceMessageDefinitionName { get; set; }
        public InputType InputType { get; set; }
        public string DeviceIdPath { get; set; }
        public string DeviceTypePath { get; set; }
        public string DefaultDeviceType { get; set; }
        public RequestProcessingFlag RequestProcessing { get; set; }
        public RestResponse Response { get; set; }
        /// <summary>
        /// Starts as "Success" unless a value is assigned.
        /// </summary>
        public string SuccessResponseMessageId { get; set; } = "Success";
        public string UrlTemplate { get; set; }
        /// <summary>
        /// The dictionaries start as null, so readers must handle that when none are assigned.
        /// </summary>
        public Dictionary<string, string> UrlParams { get; set; }
        public Dictionary<string, string> HeaderParams { get; set; }
        public string PayloadTemplate { get; set; }
        public Dictionary<string, string> PayloadParams { get; set; }
        /// <summary>
        /// Starts as "application/json", and the payload handling flag starts as
        /// IgnoreMissingFields.
        /// </summary>
        public string PayloadContentType { get; set; } = "application/json";
        public PayloadHandlingFlag PayloadHandlingFlag { get; set; } = PayloadHandlingFlag.IgnoreMissingFields;
        public Dictionary<string, string> ETLParams { get; set; }
    }
}
