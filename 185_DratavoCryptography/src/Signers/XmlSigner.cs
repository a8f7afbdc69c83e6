using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Dratavo.Cryptography.Signers
{
    /// <summary>
    /// Class that exposes methods for generating XML signatures.
    /// </summary>
    public class XmlSigner
    {
        public const string RsaSha256Signature = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
        public const string Sha256Digest = "http://www.w3.org/2001/04/xmlenc#sha256";

        /// <summary>
        /// Instantiates a new instance of the XmlSigner class
        /// </summary>
        /// <param name="cert">The certificate that will be used to sign</param>
        public XmlSigner(X509Certificate2 cert)
        {
            Certificate = cert;

            // Maps the RSA-SHA256 URI to a signature description so SignedXml can resolve it;
            // without this, ComputeSignature cannot handle that SignatureMethod.
            CryptoConfig.AddAlgorithm(typeof(RSAPKCS1SHA256SignatureDescription), RsaSha256Signature);
        }

        /// <summary>
        /// Gets the certificate that the signer will use to sign
        /// </summary>
        /// <value>
        /// The certificate to use
        /// </value>
        public X509Certificate2 Certificate { get; protected set; }

        /// <summary>
        /// Signs the specified XML document.
        /// </summary>
        /// <param name="doc">The XML document to sign.</param>
        /// <param name="keyInfoItems">Additional key information to be included in the signed document.</param>
        /// <returns>The specified XML document with an attached signature.</returns>
        public XmlDocument SignXmlFile(XmlDocument doc, params KeyInfoClause[] keyInfoItems)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            // Provider type 24 is the enhanced RSA and AES provider, which supports SHA-256; a
            // default RSA provider would reject SHA-256 signing.
            var cspParameters = new CspParameters(24);
            cspParameters.KeyContainerName = "XML_DSIG_RSA_KEY_" + Guid.NewGuid().ToString("N");

            using (var provider = new RSACryptoServiceProvider(2048, cspParameters))
            {
                provider.PersistKeyInCsp = false;

                // Copies the certificate's private key into the provider; this requires the
                // certificate to carry an exportable private key, otherwise export fails.
                provider.FromXmlString(Certificate.GetRSAPrivateKey().ToXmlString(true));

                SignedXml sa = new SignedXml(doc);
                sa.SigningKey = provider;

                Signature sig = sa.Signature;

                sa.SignedInfo.SignatureMethod = RsaSha256Signature;

                // An empty URI references the whole document, so the signature covers everything.
                Reference reference = new Reference(string.Empty);
                reference.DigestMethod = Sha256Digest;

                // The enveloped transform drops the Signature element before digesting, so
                // appending it afterwards does not change the digest.
                XmlDsigEnvelopedSignatureTransform evp = new XmlDsigEnvelopedSignatureTransform();
                reference.AddTransform(evp);

                sig.SignedInfo.AddReference(reference);

                var keyInfo = new KeyInfo();

                // A null array is allowed and yields an empty KeyInfo.
                if (keyInfoItems != null)
                {
                    foreach (var keyInfoItem in keyInfoItems)
                    {
                        keyInfo.AddClause(keyInfoItem);
                    }
                }

                sig.KeyInfo = keyInfo;

                sa.ComputeSignature();

                XmlElement xmlSignature = sa.GetXml();

                // The signature is appended last under the root, after ComputeSignature.
                doc.DocumentElement.AppendChild(doc.ImportNode(xmlSignature, true));

                // Only a leading XML declaration is removed, after signing.
                if (doc.FirstChild is XmlDeclaration)
                {
                    doc.RemoveChild(doc.FirstChild);
                }

                return doc;
            }
        }
    }
}
