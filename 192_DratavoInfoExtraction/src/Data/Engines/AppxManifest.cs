using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Dratavo.InfoExtraction.Data.Engines
{
    /// <summary>
    /// Class for parsing Appx manifest
    /// </summary>
    public class AppxManifest
    {
        /// <summary>
        ///     Manifest file name
        /// </summary>
        private const string AppxManifestXml = "AppxManifest.xml";

        /// <summary>
        ///     Path to application element
        /// </summary>
        private const string ApplicationsApplication = "Applications/Application";

        /// <summary>
        ///     ID xml element
        /// </summary>
        private const string ApplicationId = "Id";

        /// <summary>
        ///     Xml object of the manifest
        /// </summary>
        private XDocument _manifest;

        /// <summary>
        ///     Namespace needed to parse manifest
        /// </summary>
        private XNamespace _xmlns;

        /// <summary>
        ///     Reads application id from manifest
        /// </summary>
        public string AppId
        {
            get
            {
                // Gives null when either the Application element or its Id attribute is absent.
                var element = GetElementAtPath(ApplicationsApplication);

                if (element != null)
                {
                    var attribute = element.Attribute(ApplicationId);

                    if (attribute != null)
                    {
                        return attribute.Value;
                    }
                }

                return null;
            }
        }

        /// <summary>
        ///     Prevent initializer
        /// </summary>
        private AppxManifest()
        {
        }

        /// <summary>
        ///     Initializes new instance of Appx manifest object
        /// </summary>
        /// <param name="path">Appx manifest path</param>
        /// <returns>Appx manifest instance</returns>
        public static AppxManifest FromPath(string path)
        {
            return new AppxManifest().Initialize(
                () =>
                {
                    // A path that already names the manifest is used as given; any other path is
                    // taken as the package folder, e.g. "C:\pkg" becomes
                    // "C:\pkg\AppxManifest.xml".
                    if (!path.EndsWith(
                        AppxManifestXml,
                        StringComparison.
                            InvariantCultureIgnoreCase)
                        )
                    {
                        path = Path.Combine(path, AppxManifestXml);
                    }

                    return XDocument.Load(path);
                });
        }

        /// <summary>
        ///     Initializes new instance of Appx manifest object
        /// </summary>
        /// <param name="stream">Stream from file</param>
        /// <returns>Appx manifest instance</returns>
        public static AppxManifest FromStream(Stream stream)
        {
            return new AppxManifest().Initialize(
                () =>
                {
                    // Rewinds so earlier reads of the stream don't matter; a non-seekable stream
                    // throws here.
                    stream.Position = 0;

                    return XDocument.Load(stream);
                });
        }

        /// <summary>
        ///     Gets element from the manifest with the specified element path.
        /// </summary>
        /// <param name="path">
        ///     Path of the element in the manifest e. g. Applications/Application.
        /// </param>
        /// <returns>
        ///     <see cref="XElement" /> instance or <c>null</c> if the element with the specified
        ///     path is not found.
        /// </returns>
        public XElement GetElementAtPath(string path)
        {
            // A missing step makes the rest of the walk yield null instead of throwing.
            var element = _manifest != null ? _manifest.Root : null;

            foreach (var name in path.Split('/'))
            {
                // Every segment is looked up in the default namespace, so elements in any other
                // namespace are not found.
                element = element != null ? element.Element(_xmlns + name) : null;
            }

            return element;
        }

        /// <summary>
        ///     Initializes manifest and namespace
        /// </summary>
        /// <param name="loadFunc">Manifest load function</param>
        /// <returns>Itsef</returns>
        private AppxManifest Initialize(Func<XDocument> loadFunc)
        {
            // Load errors such as a missing file or malformed XML reach the caller unchanged.
            _manifest = loadFunc.Invoke();

            if (_manifest == null)
            {
                throw new ArgumentException("Unable to obtain manifest from the given source");
            }

            if (_manifest.Root != null)
            {
                var xmlNsAttribute = _manifest.Root.Attribute("xmlns");

                if (xmlNsAttribute != null)
                {
                    _xmlns = xmlNsAttribute.Value;
                }
                else
                {
                    _xmlns = null;
                }
            }
            else
            {
                _xmlns = null;
            }

            // Element lookups qualify every name with this namespace, so a manifest without a
            // default xmlns is rejected here.
            if (_xmlns == null)
            {
                throw new ArgumentException("Manifest has no default xml namespace (xmlns)");
            }

            return this;
        }
    }
}
