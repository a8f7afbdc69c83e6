using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;
using System.Collections.Generic;

namespace Dratavo.Connect.Protocols.Stacks.Onvif.Utilities.Definitions
{
    public class OnvifRequestResponse
    {
        public string Id;
        // Id of the success response this request, used when parsing the
        // success response
        public string SuccessResponseMessageKey { get; set; }
        // optional
        public string UrlTemplate { get; set; }
        // optional, values override placeholdes within the urlTemplate
        public Dictionary<string, string> UrlParams { get; set; }

        public string EnvelopeTemplate { get; set; }
        public Dictionary<string, string> EnvelopeParams { get; set; }
        public string ContentType { get; set; }
        /// <summary>
        /// Defaults to Strict (the enum has no PayloadHandlingFlag1) when a definition leaves it unset.
        /// </summary>
        public PayloadHandlingFlag PayloadHandlingFlag { get; set; } = PayloadHandlingFlag.Strict;
        /// <summary>
        /// Defaults to true, so a request is authenticated unless a definition opts out.
        /// </summary>
        public bool RequiresAuthentication { get; set; } = true;
    }
}
