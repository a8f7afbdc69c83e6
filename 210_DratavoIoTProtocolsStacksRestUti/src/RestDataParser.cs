/*
 * Defines the contract for REST data parsers: build a request's URL, payload and headers from
 * parser data objects and a request/response definition, then turn the returned text into a
 * ResponseState and a JSON token.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.Messages;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public abstract class RestDataParser
    {
        public const string SETTINGS = "Settings";
        /// <summary>
        /// Implementations return the parse state and must also assign both out parameters, the
        /// settings and the discovered devices, before returning normally.
        /// </summary>
        public abstract ResponseState Parse(string result, ReqRespDefinition msgDefs,
            List<IParserDataObject> objects, out Settings assignedSettings, out List<DiscoveredDevice> devices);
        public abstract string GetUrl(List<IParserDataObject> objects, ReqRespDefinition msgDefs);
        public abstract string GetPayload(List<IParserDataObject> objects, ReqRespDefinition msgDefs);
        public abstract List<Tuple<string, string>> GetHeaders(List<IParserDataObject> objects, ReqRespDefinition msgDefs);
        public abstract JToken GetJsonToken(string data);
    }
}
