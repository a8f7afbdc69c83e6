using System.Collections.Generic;
using Dratavo.Connect.Protocols.Stacks.Base.JsonParser;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.Connect.Protocols.Stacks.Onvif
{
	/// <summary>
	/// Thin wrappers so this stack builds endpoints and SOAP envelopes through the shared parser.
	/// </summary>
	public static class OnvifDataParser
	{
		/// <summary>
		/// Invoke GetEndpoint method on JsonParserUtilsNG with the following arguments
		/// </summary>
		public static string GetEndpoint(IList<BaseParserObject> objects, Dictionary<string, string> endpointParams, string endpointTemplate)
		{
			return JsonParserUtilsNG.GetEndpoint(objects, endpointParams, endpointTemplate);
		}

		/// <summary>
		/// Invoke GetPayload method on JsonParserUtilsNG with the envelope parameters and template
		/// </summary>
		public static string GetFullMessageContents(IList<BaseParserObject> objects, Dictionary<string, string> envelopeParams, string envelopeTemplate)
		{
			// PayloadHandlingFlag.Strict (the enum has no None) passes the filled envelope template on as it is.
			return JsonParserUtilsNG.GetPayload(objects, envelopeParams, envelopeTemplate, PayloadHandlingFlag.Strict);
		}
	}
}
