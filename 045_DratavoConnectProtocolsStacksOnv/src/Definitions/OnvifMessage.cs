using System.Collections.Generic;

namespace Dratavo.Connect.Protocols.Stacks.Onvif.Utilities.Definitions
{
    public class OnvifMessage
    {
        public string Name;
        // path within the Request message XML to DeviceId
        public string DeviceIdPath { get; set; }
        // path within the Request message XML to DeviceType (used by Discover command)
        public string DeviceTypePath { get; set; }
        // XML path within the Response message to determine if poll has succeeded, null
        // means payload is always not successful
        public string SuccessMessageResponseId { get; set; }
        /// <summary>
        /// Lookup key for OnvifApi.GetMessageDefinition; definitions that should be found by kind
        /// need distinct values here.
        /// </summary>
        public RequestProcessingFlag RequestProcessing { get; set; }
        /// <summary>
        /// Requests that make up this message, each with its own envelope, URL and success key.
        /// </summary>
        public List<OnvifRequestResponse> Requests { get; set; }
        
        // Whether or not to parse and include response body
        // (like for the orchestrator, only parse the status)
        public bool PopulateResponseBody { get; set; } = true;
    }
}
