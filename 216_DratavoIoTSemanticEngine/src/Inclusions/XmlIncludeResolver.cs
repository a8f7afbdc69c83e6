/*
 * Loads XML from a string or from a file into an XmlDocument, expanding XInclude directives
 * through Mvp.Xml's XIncludingReader as it reads. Both public methods build an XmlReader over
 * their source and pass it to one shared private step, which wraps it, loads the document and
 * closes it. The failures each method catches are logged and returned as false with a null
 * document instead of being thrown.
 */
using Serilog;
using System.Xml;
using Mvp.Xml.XInclude;
using System;
using System.Reflection;
using System.IO;

namespace Dratavo.IoT.SemanticEngine.Inclusions
{
    public class XmlIncludeResolver : IXmlIncludeResolver
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        public bool TryResolveXmlString(string xml, out XmlDocument xmlDoc)
        {
            // The out document stays null unless loading succeeds, so callers must check the
            // return value before using it.
            xmlDoc = null!;

            try
            {
                using var reader = XmlReader.Create(new StringReader(xml));
                return TryResolveXml(reader, out xmlDoc);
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
            xmlDoc = null!;

            try
            {
                // A missing file or folder surfaces as FileNotFoundException or
                // DirectoryNotFoundException. That can happen here or during loading inside
                // TryResolveXml, which does not catch either, so both reach the catches below.
                using var reader = XmlReader.Create(xmlFilePath);
                return TryResolveXml(reader, out xmlDoc);

            }
            catch (ArgumentNullException ex)
            {
                Log.Error(ex, "Null xml file path");
                return false;
            }
            catch (FileNotFoundException ex)
            {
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
            xmlDoc = null!;
            try
            {
                // XIncludingReader replaces xi:include elements with the content they reference
                // while the document is read. An include that cannot be fetched raises
                // FatalResourceException.
                using var reader = new XIncludingReader(xmlReader);
                xmlDoc = new XmlDocument();
                xmlDoc.Load(reader);
                // The using declaration still disposes the reader on every exit path, including
                // the exceptions caught below.
                reader.Close();
                return true;
            }
            catch (FatalResourceException ex)
            {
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
