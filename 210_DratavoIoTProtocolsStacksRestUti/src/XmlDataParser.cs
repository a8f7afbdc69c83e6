/*
 * Implements the REST parser contract for XML only as far as converting XML text to a JSON token;
 * Parse, GetUrl, GetPayload and GetHeaders each throw NotSupportedException. GetJsonToken lets
 * callers query XML responses with the same JToken API used for JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using System;
using System.Collections.Generic;
using System.Xml;
using log4net;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public class XmlDataParser : RestDataParser
    {
        public override ResponseState Parse(string result, ReqRespDefinition msgDefs, List<IParserDataObject> objects, out Settings assignedSettings, out List<DiscoveredDevice> devices)
        {
           throw new NotSupportedException();
        }
        public override string GetUrl(List<IParserDataObject> objects, ReqRespDefinition msgDefs)
        {
            throw new NotSupportedException();
        }
        public override string GetPayload(List<IParserDataObject> objects, ReqRespDefinition msgDefs)
        {
            throw new NotSupportedException();
        }
        public override List<Tuple<string, string>> GetHeaders(List<IParserDataObject> objects, ReqRespDefinition msgDefs)
        {
            throw new NotSupportedException();
        }
        public override JToken GetJsonToken(string data)
        {
            var doc = new XmlDocument();
            // With the resolver cleared, external DTDs and entities referenced by the XML are not
            // resolved during LoadXml.
            doc.XmlResolver = null;
            doc.LoadXml(data);
            // Example: <a><b>1</b></a> becomes {"a":{"b":"1"}}, with element text kept as a
            // string, not a number.
            return JToken.Parse(JsonConvert.SerializeXmlNode(doc));
        }
    }
}
