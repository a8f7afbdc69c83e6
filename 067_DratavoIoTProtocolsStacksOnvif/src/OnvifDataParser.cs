using System.Collections.Generic;

using Dratavo.IoT.Protocols.Stacks.Base.JsonParser;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.IoT.Protocols.Stacks.Onvif
{
    /// <summary>
    /// Parser for the ONVIF data.
    /// </summary>
    public static class OnvifDataParser
    {
        /// <summary>
        /// Parse and retrieve the endpoint as a string from the payload.
        /// </summary>
        /// <param name="objects">The objects from the message payload.</param>
        /// <param name="endpointParams">Dictionary of parameters to look for when parsing the endpoint template. </param>
        /// <param name="endpointTemplate">The endpoint template to parse.</param>
        /// <returns>The endpoint in string format.</returns>
        public static string GetEndpoint(
            IList<BaseParserObject> objects,
            Dictionary<string, string> endpointParams,
            string endpointTemplate)
        {
            // Delegates wholly to the shared parser so ONVIF endpoints follow the same placeholder
            // rules as other stacks.
            return JsonParserUtilsNG.GetEndpoint(
                objects,
                endpointParams,
                endpointTemplate);
        }

        /// <summary>
        /// Parse and retrieve the full message contents as a XML formatted string from the payload.
        /// </summary>
        /// <param name="objects">The objects from the message payload.</param>
        /// <param name="envelopeParams">Dictionary of parameters to look for when parsing the envelope template. </param>
        /// <param name="envelopeTemplate">The message envelope template to parse.</param>
        /// <returns>The full message contents as a string in XML format.</returns>
        public static string GetFullMessageContents(
            IList<BaseParserObject> objects,
            Dictionary<string, string> envelopeParams,
            string envelopeTemplate)
        {
            return JsonParserUtilsNG.GetPayload(
                objects,
                envelopeParams,
                envelopeTemplate,
                PayloadHandlingFlag.None);
        }
    }
}
