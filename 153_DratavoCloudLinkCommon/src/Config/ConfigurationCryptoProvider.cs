/*
 * A protected-configuration provider that encrypts a configuration section with a fresh AES-256
 * key and stores that key wrapped by an RSA key pair in the machine key store. Encrypt produces an
 * XML Encryption EncryptedData element whose KeyInfo holds the RSA-wrapped AES key, tagged with a
 * fixed key name. Decrypt maps that same name to the stored RSA key and lets the nested
 * EncryptedXml subclass unwrap the AES key. Encrypt creates the key container if it is absent, but
 * Decrypt requires it to exist already, so a section can only be decrypted where that container is
 * present.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Dratavo.CloudLink.Common.Config
{
    public sealed class ConfigurationCryptoProvider: ProtectedConfigurationProvider
    {
        /// <summary>
        /// Encrypt and Decrypt reach the same machine key container through this name. Changing it
        /// leaves sections encrypted under the old container unreadable.
        /// </summary>
        private const string KeyContainerName = "NetFrameworkConfigurationKey";
        /// <summary>
        /// Encrypt writes this into the EncryptedKey as a KeyInfoName, and Decrypt maps it to the
        /// RSA key, so both sides must use the same string.
        /// </summary>
        private const string RsaKeyName = "Rsa Key";
        private const int KeySizeBits = 256;

        public override XmlNode Encrypt(XmlNode node)
        {
            var key = GetRsaCryptoServiceProvider(false);

            // Wrapping the node in a throwaway root lets EncryptData and ReplaceElement work in
            // content mode, so the whole original node, tags included, becomes the encrypted
            // payload.
            var xmlDoc = ToXmlDocument("<foo>" + node.OuterXml + "</foo>");

            var xmlEnc = new EncryptedXml(xmlDoc);

            var encryptionRootElement = xmlDoc.DocumentElement;
            
            EncryptedData encryptedData;
            EncryptedKey encryptedKey;
            
            // A new AesCryptoServiceProvider generates its own random key, so each Encrypt call
            // uses a different AES key.
            using (var messageEncryptionAlgorithm = new AesCryptoServiceProvider
            {
                Mode = CipherMode.CBC,
                KeySize = KeySizeBits,
                Padding = PaddingMode.PKCS7
            })
            {
                encryptedData = new EncryptedData
                {
                    Type = EncryptedXml.XmlEncElementUrl,
                    EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url),
                    KeyInfo = new KeyInfo(),
                    CipherData = new CipherData
                    {
                        CipherValue = xmlEnc.EncryptData(encryptionRootElement, messageEncryptionAlgorithm, content: true)
                    }
                };

                // The AES key is wrapped with the RSA key using PKCS#1 v1.5 padding (useOAEP
                // false), which matches the RSA-1.5 method URL declared here.
                encryptedKey = new EncryptedKey
                {
                    EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSA15Url),
                    KeyInfo = new KeyInfo(),
                    CipherData = new CipherData
                    {
                        CipherValue = EncryptedXml.EncryptKey(messageEncryptionAlgorithm.Key, key, useOAEP: false)
                    }
                };
            }
            
            // Links the two parts: the data's KeyInfo carries the wrapped key, and the wrapped
            // key's KeyInfo names the RSA key so Decrypt can find it.
            encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));
            encryptedKey.KeyInfo.AddClause(new KeyInfoName { Value = RsaKeyName });

            // Replaces the wrapper's children with the EncryptedData element, leaving the wrapper
            // holding only that element.
            EncryptedXml.ReplaceElement(encryptionRootElement, encryptedData, content: true);

            key.Clear();

            //we need to remove "foo" node from the encrypted structure
            foreach (XmlNode parent in xmlDoc.ChildNodes)
            {
                // The document's only element is the wrapper, and its first element child is the
                // EncryptedData element, which is returned.
                if (parent.NodeType == XmlNodeType.Element)
                {
                    foreach (XmlNode child in parent.ChildNodes)
                    {
                        if (child.NodeType == XmlNodeType.Element)
                        {
                            return child;
                        }
                    }
                }
            }

            // Reached only when the wrapper has no element child.
            return null;
        }

        public override XmlNode Decrypt(XmlNode encryptedNode)
        {
            if (encryptedNode == null)
            {
                throw new ArgumentNullException(nameof(encryptedNode));
            }

            // The incoming node is the EncryptedData element itself, so it becomes the root of the
            // new document.
            var xmlDoc = ToXmlDocument(encryptedNode.OuterXml);
            // Passing true makes this fail with a CryptographicException when the key container
            // does not exist on this machine.
            var key = GetRsaCryptoServiceProvider(true);

            var xmlEnc = new Xml(xmlDoc);
            
            // Lets the base class find the RSA key by the name Encrypt wrote into the
            // EncryptedKey.
            xmlEnc.AddKeyNameMapping(RsaKeyName, key);

            // Replaces the EncryptedData root with the decrypted original node, so DocumentElement
            // is afterwards the restored section.
            xmlEnc.DecryptDocument();

            key.Clear();

            return xmlDoc.DocumentElement;
        }

        private static XmlDocument ToXmlDocument(string xmlText)
        {
            // Whitespace is kept so the section's formatting survives the round trip, and DTDs are
            // ignored rather than processed while loading.
            var doc = new XmlDocument()
            {
                PreserveWhitespace = true
            };
            
            using(var sr = new XmlTextReader(new StringReader(xmlText)))
            {
                sr.DtdProcessing = DtdProcessing.Ignore;
                doc.Load(sr);
            }

            return doc;
        }

        private static RSA GetRsaCryptoServiceProvider(bool keyMustExist)
        {
            // KeyNumber 1 selects the key-exchange key pair in the container.
            var cspParams = new CspParameters {
                KeyContainerName = KeyContainerName,
                KeyNumber = 1,
                ProviderType = 1 // PROV_RSA_FULL
            };

            // The machine store places the container in machine-wide storage rather than in one
            // user's profile.
            cspParams.Flags |= CspProviderFlags.UseMachineKeyStore;

            // Decrypt opens only an existing key. Encrypt may create the container, and a key
            // created this way is marked non-exportable.
            if (keyMustExist)
            {
                cspParams.Flags |= CspProviderFlags.UseExistingKey;
            }
            else
            {
                cspParams.Flags |= CspProviderFlags.UseNonExportableKey; //audit level >=2 requires that key has no exportable column                    
            }

            return new RSACryptoServiceProvider(cspParams);
        }

        /// <summary>
        /// An EncryptedXml variant whose key lookup unwraps the AES key from the first EncryptedKey
        /// clause in the data's KeyInfo.
        /// </summary>
        private sealed class Xml: EncryptedXml
        {
            public Xml(XmlDocument doc) : base(doc)
            {
            }

            public override SymmetricAlgorithm GetDecryptionKey(EncryptedData encryptedData, string symmetricAlgorithmUri)
            {
                EncryptedKey encryptedKey = null;

                // Only the first EncryptedKey clause is used; clauses of other kinds are skipped.
                foreach (var clause in encryptedData.KeyInfo)
                {
                    var encryptedKeyClause = clause as KeyInfoEncryptedKey;

                    if (encryptedKeyClause != null)
                    {
                        encryptedKey = encryptedKeyClause.EncryptedKey;
                        break;
                    }
                }

                // With no embedded wrapped key, or one that cannot be unwrapped, the default
                // EncryptedXml lookup is used instead.
                if (encryptedKey == null)
                {
                    return base.GetDecryptionKey(encryptedData, symmetricAlgorithmUri);
                }

                // DecryptEncryptedKey resolves the RSA key through the key-name mapping added in
                // Decrypt.
                var decryptedKey = DecryptEncryptedKey(encryptedKey);

                if (decryptedKey == null)
                {
                    return base.GetDecryptionKey(encryptedData, symmetricAlgorithmUri);
                }

                // Only the key is set here. The provider's default CBC mode and PKCS7 padding
                // match the settings Encrypt used.
                return new AesCryptoServiceProvider
                {
                    Key = decryptedKey
                }; 
            }
        }
    }
}
