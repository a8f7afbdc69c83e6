using System.Text.Json;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace Dratavo.Connect.Common.JsonXmlUtilities;

/// <summary>
/// Tells JSON from XML text and converts between them (declared nowhere in the tree; written from its callers:
/// the $XML payload function here, the REST data parser and the webhook receiver).
/// </summary>
public static class JsonXmlUtils
{
    public static bool IsJson(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return false;
        try
        {
            using var _ = JsonDocument.Parse(text);
            return true;
        }
        catch (System.Text.Json.JsonException)
        {
            return false;
        }
    }

    public static bool IsXml(string text)
    {
        if (string.IsNullOrWhiteSpace(text) || !text.TrimStart().StartsWith('<'))
            return false;
        try
        {
            XDocument.Parse(text);
            return true;
        }
        catch (XmlException)
        {
            return false;
        }
    }

    /// <summary>
    /// The root element becomes the single top-level property of the JSON object.
    /// </summary>
    public static string XmlToJson(string xml) => JsonConvert.SerializeXNode(XDocument.Parse(xml), Newtonsoft.Json.Formatting.None);

    /// <summary>
    /// The JSON object must have a single top-level property, which becomes the root element.
    /// </summary>
    public static string JsonToXml(string json) => JsonConvert.DeserializeXNode(json)!.ToString(SaveOptions.DisableFormatting);
}
