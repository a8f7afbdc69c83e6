/*
 * Tells the web message encoder how to read a request body, choosing only from the incoming
 * content type string.
 */
using System.ServiceModel.Channels;

namespace Dratavo.Utilities.Networking.ServiceModel
{
    public class RawContentTypeMapper : WebContentTypeMapper
    {
        public override WebContentFormat GetMessageFormatForContentType(string contentType)
        {
            // The check ignores case, and the XML test runs first. A type such as
            // "application/xml+json" therefore maps to Xml, while "text/plain" or "image/png"
            // falls through to Raw.
            contentType = contentType.ToUpper();

            if (contentType.Contains("XML"))
            {
                return WebContentFormat.Xml;
            }

            if (contentType.Contains("JSON"))
            {
                return WebContentFormat.Json;
            }

            return WebContentFormat.Raw;
        }
    }
}
