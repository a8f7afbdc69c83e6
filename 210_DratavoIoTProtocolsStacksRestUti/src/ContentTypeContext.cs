/*
 * Holds one interchangeable RestDataParser and forwards every REST operation to it: building the
 * URL, payload and headers for a request, parsing a response string into a ResponseState with any
 * assigned settings and discovered devices, and turning text into a JToken. SetParsingStrategy has
 * to be called before the other methods give results; until then, or after it is passed null, each
 * of them returns null because every call goes through the null-conditional operator.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    using Newtonsoft.Json.Linq;
    using Dratavo.IoT.Protocols.Utilities.Messages;
    using Dratavo.IoT.Protocols.Utilities.PACommon;
    using System;
    using System.Collections.Generic;

    public class ContentTypeContext
    {
        //---------------------------------------------------------------------------

        #region Fields

        //---------------------------------------------------------------------------

        private RestDataParser restDataParser;

        //---------------------------------------------------------------------------

        #endregion

        //---------------------------------------------------------------------------

        #region Methods

        //---------------------------------------------------------------------------

        public void SetParsingStrategy(RestDataParser parser)
        {
            // Replacing the parser changes the behaviour of all later calls, since this single
            // field is the only state kept here.
            this.restDataParser = parser;
        }

        //---------------------------------------------------------------------------

        public ResponseState Parse(string result, ReqRespDefinition msgDefs, List<IParserDataObject> objects, out Settings assignedSettings, out List<DiscoveredDevice> devices)
        {
            // The out parameters are cleared first so they are definitely assigned and hold null
            // when no parser is set and the call below is skipped.
            assignedSettings = null;
            devices = null;

            // When a parser is present, its own out values overwrite the nulls set above.
            return this.restDataParser?.Parse(result, msgDefs, objects, out assignedSettings, out devices);
        }

        //---------------------------------------------------------------------------

        public string GetUrl(List<IParserDataObject> objects, ReqRespDefinition msgDefs)
        {
            return this.restDataParser?.GetUrl(objects, msgDefs);
        }

        //---------------------------------------------------------------------------

        public string GetPayload(List<IParserDataObject> objects, ReqRespDefinition msgDefs)
        {
            return this.restDataParser?.GetPayload(objects, msgDefs);
        }

        //---------------------------------------------------------------------------

        public List<Tuple<string, string>> GetHeaders(List<IParserDataObject> objects, ReqRespDefinition msgDefs)
        {
            // Returns null rather than an empty list when no parser is set, so callers must check
            // before iterating.
            return this.restDataParser?.GetHeaders(objects, msgDefs);
        }

        //---------------------------------------------------------------------------

        public JToken GetJsonToken(string data)
        {
            return this.restDataParser?.GetJsonToken(data);
        }

        //---------------------------------------------------------------------------
        #endregion

        //---------------------------------------------------------------------------
    }
}
