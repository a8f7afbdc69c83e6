using System.Net.Http;
using System.Xml;
using Dratavo.Identity.Resources.Model;

namespace Dratavo.Identity.Resources.Utils
{
    /// <summary>
    /// Reads the identity provider part (IDPSSODescriptor) of SAML 2.0 metadata into a
    /// <see cref="MetadataRequestContext" />.
    /// </summary>
    public static class MetadataReader
    {
        private const string MetadataNamespace = "urn:oasis:names:tc:SAML:2.0:metadata";
        private const string XmlSignatureNamespace = "http://www.w3.org/2000/09/xmldsig#";

        /// <summary>
        /// Shared by all calls so connections are reused instead of opened per download.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();

        /// <summary>
        /// Downloads the metadata from <paramref name="metadataUrl" /> and reads it.
        /// </summary>
        public static MetadataRequestContext ReadIdpMetaData(string metadataUrl)
        {
            // Empty or whitespace-only URLs are refused as well as null.
            if (string.IsNullOrWhiteSpace(metadataUrl))
                throw new ArgumentNullException(nameof(metadataUrl));

            // Blocks the caller until the download ends. A non-success HTTP status throws
            // HttpRequestException.
            var content = HttpClient.GetStringAsync(metadataUrl).GetAwaiter().GetResult();
            var document = new XmlDocument { XmlResolver = null };
            // With DTDs prohibited and no resolver, a document with a DOCTYPE throws XmlException
            // and no external entity is fetched.
            using (var reader = XmlReader.Create(new StringReader(content), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                document.Load(reader);
            }

            return ReadIdpMetaDataFromXmlDocument(document);
        }

        /// <summary>
        /// Reads the entity ID, the signing certificates and the single sign-on and logout
        /// endpoints (keyed by binding; the first endpoint of a binding wins).
        /// </summary>
        public static MetadataRequestContext ReadIdpMetaDataFromXmlDocument(XmlDocument metadataXmlDocument)
        {
            if (metadataXmlDocument == null)
                throw new ArgumentNullException(nameof(metadataXmlDocument));

            var namespaces = new XmlNamespaceManager(metadataXmlDocument.NameTable);
            namespaces.AddNamespace("md", MetadataNamespace);
            namespaces.AddNamespace("ds", XmlSignatureNamespace);

            // Takes the first EntityDescriptor in document order at any depth, so an aggregate
            // file yields only its first entity.
            var entityDescriptor = metadataXmlDocument.SelectSingleNode("//md:EntityDescriptor", namespaces) as XmlElement
                ?? throw new XmlException("The metadata has no EntityDescriptor element.");
            // Must be a direct child of the entity descriptor.
            var idpDescriptor = entityDescriptor.SelectSingleNode("md:IDPSSODescriptor", namespaces) as XmlElement
                ?? throw new XmlException("The metadata has no IDPSSODescriptor element.");

            var context = new MetadataRequestContext
            {
                EntityID = entityDescriptor.GetAttribute("entityID"),
                MetadataValidUntil = entityDescriptor.HasAttribute("validUntil") ? entityDescriptor.GetAttribute("validUntil") : null,
                AuthRequestSigned = string.Equals(idpDescriptor.GetAttribute("WantAuthnRequestsSigned"), "true", StringComparison.OrdinalIgnoreCase),
                SignatureValidationCertificatesAsBase64String = new List<string>(),
                SingleSignOnServicesBindingUrls = ReadEndpoints(idpDescriptor, "md:SingleSignOnService", namespaces),
                LogoutServicesBindingUrls = ReadEndpoints(idpDescriptor, "md:SingleLogoutService", namespaces),
            };

            // A key descriptor without "use" serves both signing and encryption.
            foreach (XmlElement keyDescriptor in idpDescriptor.SelectNodes("md:KeyDescriptor", namespaces))
            {
                var use = keyDescriptor.GetAttribute("use");
                // The comparison is ordinal and case-sensitive, so any use other than "signing",
                // such as "encryption", is skipped.
                if (use.Length != 0 && !string.Equals(use, "signing", StringComparison.Ordinal))
                    continue;

                foreach (XmlNode certificate in keyDescriptor.SelectNodes(".//ds:X509Certificate", namespaces))
                {
                    // Line breaks and other whitespace inside the certificate text are dropped
                    // before it is kept. Empty certificates are skipped.
                    var base64 = string.Concat(certificate.InnerText.Where(c => !char.IsWhiteSpace(c)));
                    if (base64.Length != 0)
                        context.SignatureValidationCertificatesAsBase64String.Add(base64);
                }
            }

            return context;
        }

        private static Dictionary<string, string> ReadEndpoints(XmlElement descriptor, string elementName, XmlNamespaceManager namespaces)
        {
            var endpoints = new Dictionary<string, string>();
            foreach (XmlElement endpoint in descriptor.SelectNodes(elementName, namespaces))
            {
                // The first endpoint for a binding is kept and later duplicates are ignored.
                endpoints.TryAdd(endpoint.GetAttribute("Binding"), endpoint.GetAttribute("Location"));
            }

            return endpoints;
        }
    }
}
