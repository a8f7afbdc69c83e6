namespace Dratavo.InfoExtraction.Data.ModernAppInfoExtractionLogic
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml;

    using Dratavo.Utilities.Extensions;

    /// <summary>
    /// Contains Extensions for class : EnterpriseApplication
    /// </summary>
    internal static class EnterpriseAppExtensions
    {
        /// <summary>
        /// Extension method to check if there is a subnode child for a given XML node
        /// </summary>
        /// <param name="xdoc">Xml Document to be searched from</param>
        /// <param name="parentNode">
        /// Name of the parent node for which sub nodes nedds to be verified
        /// </param>
        /// <param name="ns">
        /// The Namespace for which XML node is present
        /// </param>
        /// <returns>
        /// Bool indicating if the given node has subnodes
        /// </returns>
        internal static bool IsSubNodePresent(this XmlDocument xdoc, string parentNode, string ns = "*")
        {
            // Only the first matching element counts. A namespace of "*" matches the local name in
            // any namespace, while null matches the qualified name as written, prefix included.
            XmlNode parentXmlNode = ns == null
                                        ? xdoc.GetElementsByTagName(parentNode)[0]
                                        : xdoc.GetElementsByTagName(parentNode, ns)[0];
            return !parentXmlNode.IsNull();
        }

        /// <summary>
        /// Method to return all subnodes of the parent node
        /// </summary>
        /// <param name="xdoc">Xmldocument to be searched from</param>
        /// <param name="parentNode">
        /// The parent node for which subnodes needs to be extracted
        /// </param>
        /// <param name="ns">
        /// The Name space for which XML node is present
        /// </param>
        /// <returns>Subnodes list</returns>
        internal static IList<XmlNode> GetTagSubNodes(this XmlDocument xdoc, string parentNode, string ns = "*")
        {
            // The lookup is the same as in IsSubNodePresent, but a missing parent throws instead
            // of returning false.
            XmlNode parentXmlNode = ns == null
                                        ? xdoc.GetElementsByTagName(parentNode)[0]
                                        : xdoc.GetElementsByTagName(parentNode, ns)[0];

            if (parentXmlNode.IsNull())
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Node Not Found:  \"{0}\"", parentNode));
            }

            // All child nodes are returned, comments and whitespace nodes included if the document
            // keeps them, so callers filter by name.
            var childElements = parentXmlNode.ChildNodes.Cast<object>().Select(node => node as XmlNode);
            return childElements.ToList();
        }

        /// <summary>
        /// Method to retrieve Attribute name and value pair for a given node
        /// </summary>
        /// <param name="xmlDoc">
        /// Xml document to search the node
        /// </param>
        /// <param name="parentNode">
        /// Name of the parent node for which attribute name value pair neds to be retrieved
        /// </param>
        /// <returns>
        /// Key and value pair of attributes .Empty if no attribute found
        /// </returns>
        internal static Dictionary<string, string> GetTagAttributes(this XmlDocument xmlDoc, string parentNode)
        {
            var dictionary = new Dictionary<string, string>();
            // Any namespace is matched. A missing element or a non-element match gives an empty
            // dictionary, not an exception.
            if (xmlDoc.GetElementsByTagName(parentNode, "*")[0] is XmlElement informationNode)
            {
                foreach (XmlAttribute attribute in informationNode.Attributes)
                {
                    dictionary.Add(attribute.Name, attribute.Value);
                }
            }

            return dictionary;
        }
    }
}
