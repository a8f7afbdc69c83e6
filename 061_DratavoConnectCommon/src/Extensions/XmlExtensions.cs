/*
 * Helpers for navigating and flattening XML. RemoveAllNamespaces walks the element and all its
 * descendants, replaces each qualified name with its local name, and rebuilds the attributes
 * without namespace declarations.
 */
using System.Xml.Linq;

namespace Dratavo.Connect.Common.Extensions;

public static class XmlExtensions
{
	public static XElement? FirstElement(this XContainer container)
	{
		return container.Elements().FirstOrDefault();
	}

	public static void RemoveAllNamespaces(this XDocument xml)
	{
		RemoveAllNamespaces(xml.Root!);
	}

	public static void RemoveAllNamespaces(this XElement xml)
	{
		foreach (var element in xml.DescendantsAndSelf())
		{
			element.Name = element.Name.LocalName;

			// Attributes are recreated with local names because an XAttribute's name cannot be
			// reassigned.
			element.ReplaceAttributes(
				element.Attributes()
					.Where(xa => !xa.IsNamespaceDeclaration)
					.Select(xatt => new XAttribute(xatt.Name.LocalName, xatt.Value))
			);
		}
	}
}
