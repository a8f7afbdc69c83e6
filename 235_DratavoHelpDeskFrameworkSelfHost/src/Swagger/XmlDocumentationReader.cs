namespace Dratavo.HelpDesk.Framework.SelfHost.Swagger
{
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;

    /// <summary>
    /// Reads the summaries of a compiler-generated XML documentation file; each file is read once.
    /// </summary>
    public class XmlDocumentationReader
    {
        private readonly ConcurrentDictionary<string, XDocument> _documents = new ConcurrentDictionary<string, XDocument>();

        /// <summary>
        /// The summary of a method, or null when the file or the entry is missing.
        /// </summary>
        public string GetSummary(string xmlPath, MethodInfo method)
        {
            if (string.IsNullOrEmpty(xmlPath) || method == null)
            {
                return null;
            }

            var document = _documents.GetOrAdd(xmlPath, path => File.Exists(path) ? XDocument.Load(path) : new XDocument());
            var parameters = method.GetParameters().Select(parameter => parameter.ParameterType.FullName).ToArray();
            var memberName = "M:" + method.DeclaringType.FullName + "." + method.Name + (parameters.Length == 0 ? string.Empty : "(" + string.Join(",", parameters) + ")");
            var summary = document.Descendants("member").Where(member => (string)member.Attribute("name") == memberName).Select(member => member.Element("summary")).FirstOrDefault();
            return summary == null ? null : string.Join(" ", summary.Value.Split(new[] { ' ', '\r', '\n', '\t' }, System.StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
