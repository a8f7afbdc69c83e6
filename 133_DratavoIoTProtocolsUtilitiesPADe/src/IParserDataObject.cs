/*
 * Common contract for reading a named value as a JSON token or XML string and for setting a named
 * value from a string.
 */
namespace Dratavo.IoT.Protocols.Utilities.PADefinitions
{
    using Newtonsoft.Json.Linq;

    public interface IParserDataObject
    {
        JToken GetJsonToken(string name); // Resources
        string GetXmlToken(string name); // Resources
        bool SetToken(string name, string value);
    }
}
