/*
 * Turns an input's JSON resource into an XML fragment string and exposes that string to key-based
 * lookup through GetObjectValue. Create is the only code here that fills Xml, and it returns null
 * when the input is empty or cannot be converted.
 */
using System;
using System.IO;
using System.Xml;

using Newtonsoft.Json;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Onvif.Utilities;

namespace Dratavo.IoT.Protocols.Stacks.Onvif
{
    public class OnvifResourcePayload : BaseParserObject
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private const string DummyRootName = "r";

        public string Xml { get; set; }

        public override string ParserObjectName => nameof(OnvifResourcePayload);

        public override object GetObjectValue(string key)
        {
            // A null key yields null and never reaches the switch or the base lookup.
            if (key == null)
            {
                return null;
            }

            switch (key)
            {
                case nameof(Xml):
                    return Xml;

                default:
                    return base.GetObjectValue(key);
            }
        }

        public static OnvifResourcePayload Create(InputNG input)
        {
            if (input.Resource != null)
            {
                try
                {
                    // JSON with several top-level properties has no single XML root, so the dummy
                    // root wraps them; for example, {"A":1,"B":2} becomes an r element holding A
                    // and B.
                    var xmlDoc = JsonConvert.DeserializeXmlNode(input.Resource.ToJsonString(), DummyRootName);

                    if (xmlDoc?.FirstChild == null || xmlDoc.FirstChild.ChildNodes.Count == 0)
                    {
                        return null;
                    }

                    using var sw = new StringWriter();
                    using var xw = new OnvifPayloadXmlWriter(sw);
                    // Only the children of the dummy root are written, so the r element never
                    // appears in Xml.
                    xmlDoc.FirstChild.WriteContentTo(xw);
                    // Flush pushes any buffered output into the StringWriter before it is read.
                    xw.Flush();
                    return new OnvifResourcePayload { Xml = sw.ToString() };
                }
                catch (Exception ex)
                {
                    // Any conversion failure is logged as a warning and falls through to return
                    // null.
                    Log.Warn("Exception trying to create XML payload from JSON", ex);
                }
            }

            return null;
        }
    }
}
