/*
 * Parses a DER-encoded PKCS#10 request into an object, filling the subject, public key, challenge
 * password and key usages. It then checks the signature over the raw CertificationRequestInfo
 * using the embedded public key. Decode walks the structure with DERReader, stepping into or over
 * elements. Each private reader saves reader.Position and restores it, so the caller's next
 * StepOver skips the whole element. Attributes and signature algorithms are dispatched by OID
 * string through two static tables: unknown attributes are skipped, while an unknown signature
 * algorithm throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dratavo.Cryptography.ASN1;

namespace Dratavo.Cryptography.PKCS10
{
    /// <summary>
    /// Represents a PKCS#10 certification request.
    /// </summary>
    public class CertificationRequest
    {
        #region Public Properties

        /// <summary>
        /// The challenge password.
        /// </summary>
        public string ChallengePassword { get; set; }

        /// <summary>
        /// The key usages.
        /// </summary>
        public X509KeyUsageFlags? KeyUsages { get; set; }

        /// <summary>
        /// The public key.
        /// </summary>
        public AsymmetricAlgorithm PublicKey { get; set; }

        /// <summary>
        /// The subject.
        /// </summary>
        public X500DistinguishedName Subject { get; set; }

        /// <summary>
        /// Certification request version.
        /// </summary>
        public int Version { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new certification request.
        /// </summary>
        public CertificationRequest()
        {
            // Version has a private setter and Decode skips the version element, so a decoded
            // request still reports 0.
            Version = 0;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Decode a message.
        /// </summary>
        /// <param name="message">
        /// The message to decode.
        /// </param>
        /// <returns>
        /// The PKCS#10 certification request.
        /// </returns>
        public static CertificationRequest Decode(byte[] message)
        {
            DERReader reader = new DERReader(message);

            CertificationRequest request = new CertificationRequest();

            // This enters the outer CertificationRequest SEQUENCE, leaving the reader on
            // CertificationRequestInfo.
            reader.StepInto();

            // The raw CertificationRequestInfo encoding is captured before stepping into it,
            // because exactly these bytes are what the signature covers.
            AsnEncodedData ce = reader.RawData;

            // CertificationRequestInfo
            reader.StepInto();

            // Version
            reader.StepOver();

            // Subject Name
            request.Subject = new X500DistinguishedName(reader.RawData);
            reader.StepOver();

            // Subject Public Key Info
            request.ReadPublicKeyInfo(reader);
            // ReadPublicKeyInfo restored the position to the start of SubjectPublicKeyInfo, so
            // this StepOver moves past the whole element to the attributes.
            reader.StepOver();

            // Attributes
            request.ReadAttributes(reader);
            // Past the attributes, the reader leaves CertificationRequestInfo and reaches the
            // outer AlgorithmIdentifier.
            reader.StepOver();

            // Signature Algorithm
            reader.StepInto();

            // Signature Algorithm OID
            Oid signatureAlgorithm = reader.Value as Oid;
            reader.StepOver();

            // Signature Algorithm Parameters (skip)
            reader.StepOver();

            // Signature
            byte[] signature = reader.Value as byte[];

            Action<CertificationRequest, byte[], byte[]> verifySignature;

            // Example: OID "1.2.840.113549.1.1.11" selects VerifyRSASHA256. Verifiers throw on
            // failure, so reaching the return means the signature matched.
            if (_signatureVerifiers.TryGetValue(signatureAlgorithm.Value, out verifySignature))
            {
                verifySignature(request, ce.RawData, signature);
            }
            else
            {
                throw new NotSupportedException("The request's signature algorithm is not supported.");
            }

            return request;
        }

        #endregion

        #region Private methods

        private void ReadAttributes(DERReader reader)
        {
            DERReader.Locator position = reader.Position;

            reader.StepInto();

            // The loop relies on NestingLevel dropping to 2 once the last Attribute in the set has
            // been passed. An empty attributes set ends it immediately.
            while (reader.NestingLevel > 2)
            {
                // This enters one Attribute SEQUENCE. After its OID the reader sits on the values
                // SET.
                reader.StepInto();

                // Attribute OID.
                Oid attribute = reader.Value as Oid;
                reader.StepOver();

                Action<CertificationRequest, DERReader> readAttribute;

                if (_attributeReaders.TryGetValue(attribute.Value, out readAttribute))
                {
                    // The handler restores the position to the values SET, so both branches need
                    // the same StepOver to reach the next Attribute.
                    readAttribute(this, reader);

                    reader.StepOver();
                }
                else
                {
                    reader.StepOver();
                }
            }

            reader.Position = position;
        }

        private void ReadChallengePassword(DERReader reader)
        {
            DERReader.Locator position = reader.Position;

            // Only the first value in the SET is read. A value that does not decode to a string
            // leaves ChallengePassword null.
            reader.StepInto();
            ChallengePassword = reader.Value as string;

            reader.Position = position;
        }

        private void ReadExtensionRequest(DERReader reader)
        {
            DERReader.Locator position = reader.Position;

            // The loop below ends when stepping out of the last Extension brings the reader back
            // to this attribute's level.
            int attributeLevel = reader.NestingLevel;

            reader.StepInto();
            // The two steps enter the values SET and then the Extensions SEQUENCE, landing on the
            // first Extension.
            reader.StepInto();

            while (reader.NestingLevel > attributeLevel)
            {
                reader.StepInto();

                Oid extensionId = reader.Value as Oid;
                reader.StepOver();

                // The critical BOOLEAN is optional. When it is absent the reader is already on
                // extnValue, so no step is taken and the flag defaults to false.
                bool? extensionCritical = reader.Value as bool?;
                if (extensionCritical.HasValue)
                {
                    reader.StepOver();
                }
                else
                {
                    extensionCritical = false;
                }

                byte[] extensionValue = reader.Value as byte[];
                reader.StepOver();

                // Only key usage is interpreted. Other extensions are read and discarded. If key
                // usage appears twice, the last occurrence wins.
                switch (extensionId.Value)
                {
                    // Key usage
                    case "2.5.29.15":
                        X509KeyUsageExtension keyUsagesExtension = new X509KeyUsageExtension(new AsnEncodedData(extensionValue), extensionCritical.Value);
                        KeyUsages = keyUsagesExtension.KeyUsages;
                        break;
                }
            }

            reader.Position = position;
        }

        private void ReadPublicKeyInfo(DERReader reader)
        {
            DERReader.Locator position = reader.Position;

            reader.StepInto();
            // This enters SubjectPublicKeyInfo and then its AlgorithmIdentifier, landing on the
            // algorithm OID.
            reader.StepInto();

            Oid algorithm = reader.Value as Oid;
            AsnEncodedData parameters = null;
            // A true result is taken to mean parameters follow the OID, and one more step reaches
            // the subjectPublicKey BIT STRING. Otherwise the key is read at the current position.
            if (reader.StepOver())
            {
                parameters = reader.RawData;
                reader.StepOver();
            }
            AsnEncodedData subjectPublicKey = new AsnEncodedData(reader.Value as byte[]);

            reader.Position = position;

            // The position is restored before this line, so the reader stays usable even if
            // building the key throws.
            PublicKey = new PublicKey(algorithm, parameters, subjectPublicKey).Key;
        }

        private void VerifyRSASHA256(byte[] data, byte[] signature)
        {
            RSA rsa = PublicKey as RSA;

            if (rsa == null)
            {
                throw new NotSupportedException("PublicKey should be of type " + typeof(RSA).FullName + ".");
            }

            // VerifyData hashes the data itself, which is why Decode passes the raw request info
            // and not a digest. A non-RSA key throws NotSupportedException, and a mismatch throws
            // CryptographicException.
            if (!rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            {
                throw new CryptographicException("The message signature could not be verified.");
            }
        }

        private void VerifyRSASHA1(byte[] data, byte[] signature)
        {
            RSA rsa = PublicKey as RSA;

            if (rsa == null)
            {
                throw new NotSupportedException("PublicKey should be of type " + typeof(RSA).FullName + ".");
            }

            if (!rsa.VerifyData(data, signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1))
            {
                throw new CryptographicException("The message signature could not be verified.");
            }
        }
        #endregion

        #region Attribute readers & Signature verifiers
        /// <summary>
        /// Keys are dotted OID strings. Each handler receives the reader on the attribute's values
        /// SET and must leave it there.
        /// </summary>
        private static readonly IDictionary<string, Action<CertificationRequest, DERReader>> _attributeReaders
            = new Dictionary<string, Action<CertificationRequest, DERReader>>
            {
                {
                    // PKCS-9 challenge password
                    "1.2.840.113549.1.9.7",
                    (request, reader) => request.ReadChallengePassword(reader)
                },
                {
                    // PKCS-9 extension request
                    "1.2.840.113549.1.9.14",
                    (request, reader) => request.ReadExtensionRequest(reader)
                }
            };

        /// <summary>
        /// Two OIDs both map to RSA with SHA-1. Any algorithm not listed makes Decode throw.
        /// </summary>
        private static readonly IDictionary<string, Action<CertificationRequest, byte[], byte[]>> _signatureVerifiers
            = new Dictionary<string, Action<CertificationRequest, byte[], byte[]>>
            {
                {
                    // PKCS-1 SHA-1
                    "1.2.840.113549.1.1.5",
                    (request, data, signature) => request.VerifyRSASHA1(data, signature)
                },
                {
                    // PKCS-1 SHA-1
                    "1.3.14.3.2.29",
                    (request, data, signature) => request.VerifyRSASHA1(data, signature)
                },
                {
                    // PKCS-1 SHA-256
                    "1.2.840.113549.1.1.11",
                    (request, data, signature) => request.VerifyRSASHA256(data, signature)
                }
            };

        #endregion
    }
}
