/*
 * Contract for reading named values as JSON or XML tokens and setting them from strings.
 */
using Newtonsoft.Json.Linq;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public interface IParserDataObject
    {
        JToken GetJsonToken(string name);
        string GetXmlToken(string name);
        bool SetToken(string name, string value);
    }
}
