/*
 * Turns the JSON resource carried by an InputNG into an XML string for ONVIF requests. Parser
 * lookups can then read that string under the key "Xml".
 */
using System.Reflection;
using System.Xml;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Onvif.Utilities;
using Newtonsoft.Json;


namespace Dratavo.Connect.Protocols.Stacks.Onvif;

public class OnvifResourcePayload : BaseParserObject
{
	private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);
	/// <summary>
	/// A JSON object with several top-level properties has no single XML root, so the converter
	/// wraps everything in this element.
	/// </summary>
	private const string DummyRootName = "r";

	public override string ParserObjectName { get; } = nameof(OnvifResourcePayload);

	public string Xml { get; set; }

	public override object GetObjectValue(string key) => key switch
	{
		null => null,
		nameof(Xml) => Xml,
		_ => base.GetObjectValue(key)
	};

	/// <summary>
	/// Returns null in three cases: the resource is missing, it converts to an empty root, or
	/// conversion throws. A thrown exception is logged as a warning and never rethrown.
	/// </summary>
	public static OnvifResourcePayload Create(InputNG input)
	{
		if (input.Resource != null)
		{
			try
			{
				// For example, {"a":1} becomes <r><a>1</a></r>.
				var doc = JsonConvert.DeserializeXmlNode(input.Resource.ToJsonString(), DummyRootName);

				if (doc?.FirstChild is null || doc.FirstChild.ChildNodes.Count == 0)
				{
					return null;
				}

				using var stream = new StringWriter();
				using var writer = new OnvifPayloadXmlWriter(stream);
				// Only the children of the wrapper are written, so the element a from the example
				// appears in Xml but r does not.
				doc.FirstChild.WriteContentTo(writer);
				writer.Flush();

				return new OnvifResourcePayload
				{
					Xml = stream.ToString()
				};
			}
			catch (Exception e)
			{
				Log.Warn("Exception trying to create XML payload from JSON", e);
			}
		}

		return null;
	}
}
