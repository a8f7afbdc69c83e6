/*
 * Parses XML from a string or a file path into an XmlDocument with XInclude references expanded,
 * reporting failure as a false return and a log entry rather than an exception. Each public method
 * builds an XmlReader over its source and hands it to the shared private TryResolveXml. That
 * method wraps the reader in an XIncludingReader and loads the result.
 */
using Mvp.Xml.XInclude;
using Serilog;
using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Dratavo.Connect.SemanticEngine.Inclusions
{
    public interface IXmlIncludeResolver
    {
        bool TryResolveXmlString(string xml, out XmlDocument xmlDoc);

        bool TryResolveXmlFile(string xmlFilePath, out XmlDocument xmlDoc);
    }

    public class XmlIncludeResolver : IXmlIncludeResolver
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        public bool TryResolveXmlString(string xml, out XmlDocument xmlDoc)
        {
            // The out parameter is cleared first, so every false return leaves it null.
            xmlDoc = null;
            try
            {
                // StringReader throws ArgumentNullException for a null string, which the first
                // catch below handles.
                using var xmlStringReader = new StringReader(xml);
                using XmlReader r = XmlReader.Create(xmlStringReader);
                return this.TryResolveXml(r, out xmlDoc);
            }
            catch (ArgumentNullException ex)
            {
                Log.Error(ex, "Null xml file path");
                return false;
            }
            catch (XmlException ex)
            {
                Log.Error(ex, "Failed to resolve xml");
                return false;
            }
        }

        public bool TryResolveXmlFile(string xmlFilePath, out XmlDocument xmlDoc)
        {
            xmlDoc = null;
            try
            {
                using XmlReader r = XmlReader.Create(xmlFilePath);
                // Reader creation errors are caught here, while load and include errors are mostly
                // handled inside TryResolveXml.
                return this.TryResolveXml(r, out xmlDoc);
            }
            catch (ArgumentNullException ex)
            {
                Log.Error(ex, "Null xml file path");
                return false;
            }
            catch (FileNotFoundException ex)
            {
                // A missing file and a missing folder are logged the same way and both give false.
                Log.Error(ex, "Xml file:{XmlFilePath} not found", xmlFilePath);
                return false;
            }
            catch (DirectoryNotFoundException ex)
            {
                Log.Error(ex, "Xml file:{XmlFilePath} not found", xmlFilePath);
                return false;
            }
            catch (XmlException ex)
            {
                Log.Error(ex, "Failed to resolve xml");
                return false;
            }
        }

        private bool TryResolveXml(XmlReader xmlReader, out XmlDocument xmlDoc)
        {
            xmlDoc = null;
            try
            {
                using XIncludingReader x = new XIncludingReader(xmlReader);
                // Loading through the XIncludingReader makes the document hold the included
                // content in place of the xi:include elements.
                xmlDoc = new XmlDocument();
                xmlDoc.Load(x);
                // The using declaration also disposes the including reader when the block exits.
                x.Close();
                return true;
            }
            catch (FatalResourceException ex)
            {
                // Raised by the XInclude layer when an included resource cannot be loaded;
                // malformed markup in any source lands in the XmlException handler instead.
                Log.Error(ex, "Failed to resolve xi:include");
                return false;
            }
            catch (XmlException ex)
            {
                Log.Error(ex, "Failed to resolve xml");
                return false;
            }
        }
    }
}
