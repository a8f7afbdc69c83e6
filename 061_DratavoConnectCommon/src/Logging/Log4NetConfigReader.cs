/*
 * Reads the value attribute of the baseAddress element inside the LoggingServiceAppender appender
 * of a log4net XML file. It returns null if the file, appender, element or attribute is missing,
 * but logs an error only for a missing file or appender. Malformed XML makes XDocument.Load throw
 * to the caller.
 */
using log4net;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Dratavo.Connect.Common.Logging
{
    public static class Log4NetConfigReader
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string? GetLoggingServiceBaseAddress(string configFilePath)
        {
            if (string.IsNullOrWhiteSpace(configFilePath) || !File.Exists(configFilePath))
            {
                Log.Error("Invalid log4net config file path: " + configFilePath);
                return null;
            }

            var document = XDocument.Load(configFilePath);
            //Navigate to appender element with Name attribute value as LoggingServiceAppender
            var element = document.Descendants("appender").FirstOrDefault(a => string.Equals((string)a.Attribute("name"), "LoggingServiceAppender", System.StringComparison.OrdinalIgnoreCase));
            // The name match ignores case, and the first matching appender wins. An appender
            // without a name attribute casts to null and never matches.
            if (element == null)
            {
                Log.Error("Could not find appender LoggingServiceAppender");
                return null;
            }

            var baseAddressElement = element.Element("baseAddress");

            if (baseAddressElement == null)
            {
                return null;
            }

            var baseAddressAttribute = baseAddressElement.Attribute("value");

            if (baseAddressAttribute == null)
            {
                return null;
            }

            // Returns the attribute text exactly as written, with no trimming or URI check.
            return baseAddressAttribute.Value;
        }
    }
}
