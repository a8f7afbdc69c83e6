using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace Dratavo.TelnoNex.DraveNia
{
    /// <summary>
    /// Compact base32 codec plus DSA and RSA signing helpers for strings and XML documents. Both
    /// signing paths and the verifying path share the two embedded key blobs, so a string signed
    /// here only verifies against the matching public blob.
    /// </summary>
    public static class Cripter
    {
        public const string Base32CharsOnly = "ABCDEFGHJKLMNPQRSTUVWXYZ";

        /// <summary>
        /// Digits 0 and 1 are left out of this set.
        /// </summary>
        public const string Base32Digits = "23456789";

        /// <summary>
        /// 24 letters plus 8 digits give exactly 32 symbols. A symbol's index is its 5-bit value,
        /// so reordering this string breaks every stored encoding.
        /// </summary>
        public const string Base32Chars = Base32CharsOnly + Base32Digits;

        private const int MinEncodingDataLength = 16;

        /// <summary>
        /// Packs bits least-significant first, 5 per character, and the last character may be
        /// partly filled. Example: 16 bytes are 128 bits, which makes 26 characters; a 40-byte
        /// signature makes 64.
        /// </summary>
        public static string Encode(byte[] data)
        {
            // Inputs shorter than 16 bytes are rejected, so an empty array throws instead of
            // producing an empty string.
            if (data.Length < MinEncodingDataLength)
                throw new ArgumentException("Too small length of data to be encoded (" + data.Length +
                    " while minimum " + MinEncodingDataLength + " is allowed)");

            var sb = new StringBuilder();
            byte remainingBits = 0;
            for (var i = 0; i < data.Length;)
            {
                // Takes the 5 bits starting at bit offset remainingBits within the current byte.
                var b = (byte)((data[i] & (byte)(((1 << 5) - 1) << remainingBits)) >> remainingBits);
                // With an offset above 3, the 5-bit group runs past this byte, so its high bits
                // come from the next byte.
                if (remainingBits > 8 - 5) // crossing bytes
                {
                    // On the last byte there is no next byte, and the missing high bits stay zero.
                    if (++i < data.Length) // not last byte
                    {
                        var nextByte = i < data.Length ? data[i] : 0;
                        // Keeps just the bits still needed. Example: at offset 6, two bits came
                        // from this byte, and the mask 0b111 takes three more from the next byte.
                        var bitsMask = ((1 << 5) - 1) >> (8 - remainingBits);
                        var nextPart = ((nextByte & bitsMask) << (8 - remainingBits));

                        b |= (byte)nextPart;
                    }
                }
                else if (remainingBits == 8 - 5) // at subsequent byte edge
                    ++i;

                // The offset cycles 0, 5, 2, 7, 4, 1, 6, 3 and then back to 0, which covers 8
                // characters per 5 bytes.
                remainingBits = (byte)((remainingBits + 5) % 8);
                sb.Append(Base32Chars[b]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reverses Encode. The output length is floor(chars*5/8), so the partial bits in the last
        /// character are dropped. Any character outside the alphabet throws, including lowercase.
        /// </summary>
        public static byte[] Decode(string strEncoded)
        {
            int remainingBits = 0;
            int sourcePos = 0;
            var data = new byte[(strEncoded.Length * 5) / 8];
            for (var i = 0; i < strEncoded.Length;)
            {
                var c = strEncoded[i];
                var ch = Base32Chars.IndexOf(c);
                if (ch == -1)
                    throw new ArgumentException("Incorrect Encoded string");

                ++i;
                ch = (byte)(ch & ((1 << 5) - 1));
                // Writes the low part of the 5-bit value into the current byte at the running bit
                // offset.
                data[sourcePos] |= (byte)((ch << remainingBits) & 0xff); //lower part
                if (remainingBits <= 8 - 5 || sourcePos >= strEncoded.Length - 1)
                {
                    // An offset of 3 fills the byte exactly, so the next character starts a new
                    // byte.
                    if (remainingBits == 8 - 5) // at subsequent byte edge
                        ++sourcePos;
                }
                else // crossing bytes
                {
                    var upperPart = (byte)((ch >> (8 - remainingBits)) & 0xFF);

                    // If there is no byte left for the high bits, they must be zero padding,
                    // otherwise the input did not come from Encode.
                    if (sourcePos >= data.Length - 1)
                    {
                        if (upperPart != 0)
                            throw new ArgumentException("Can't decode string correctly");
                    }
                    else
                        data[++sourcePos] |= upperPart;
                }

                remainingBits = (remainingBits + 5) % 8;
            }

            return data;
        }

        private static readonly byte[] EncriptionPrivateKey =
        {
            0x00 // placeholder: DSA private key blob
        };

        private static readonly byte[] DecriptionPublicKey =
        {
            0x00 // placeholder: DSA public key blob
        };

        /// <summary>
        /// Signs the UTF-8 bytes of source with the embedded DSA private key. Provider type 13 is
        /// the DSS/DH provider. The returned 40 bytes are two 20-byte halves, each in reversed byte
        /// order.
        /// </summary>
        public static byte[] SignString(string source)
        {
            var cspp = new CspParameters
            {
                ProviderType = 13,
            };

            byte[] signature;
            var failed = false;

            using (var dsa = new DSACryptoServiceProvider(cspp))
            {
                dsa.ImportCspBlob(EncriptionPrivateKey);
                var encoding = new UTF8Encoding();
                var bytes = encoding.GetBytes(source);
                signature = dsa.SignData(bytes);
                // The signature is checked right after it is made, so a bad key blob fails here
                // instead of yielding a signature no one can verify.
                if (dsa.VerifyData(bytes, signature))
                {
                    // Reverses the byte order of each 20-byte half in place. VerifyStringSignature
                    // reverses them back, so both places must stay in step.
                    Array.Reverse(signature, 0, 20);
                    Array.Reverse(signature, 20, 20);
                }
                else
                    failed = true;
            }

            if (failed)
                throw new Exception("Can't verify recenlty signed string");

            return signature;
        }

        /// <summary>
        /// Takes the base32 text produced by Encode(SignString(...)).
        /// </summary>
        public static bool VerifyStringSignature(string source, string signature)
        {
            var sig = Decode(signature);
            return VerifyStringSignature(source, sig);
        }

        public static bool VerifyStringSignature(string source, byte[] signature)
        {
            // Works on a copy so the caller's array is not reordered. Inputs shorter than 40 bytes
            // throw here.
            var sig = (byte[])signature.Clone();
            Array.Reverse(sig, 0, 20);
            Array.Reverse(sig, 20, 20);

            // Loads the public blob into a machine-store provider. No user key container is needed
            // for verifying.
            var cspp = new CspParameters
            {
                ProviderType = 13,
                Flags = CspProviderFlags.UseMachineKeyStore
            };

            bool ret;
            using (var dsa = new DSACryptoServiceProvider(cspp))
            {
                dsa.ImportCspBlob(DecriptionPublicKey);
                var encoding = new UTF8Encoding();
                var bytes = encoding.GetBytes(source);
                ret = dsa.VerifyData(bytes, sig);
            }

            return ret;
        }

        private static readonly byte[] DecriptionPublicKeyRsa =
        {
            0x00 // placeholder: RSA public key blob
        };

        /// <summary>
        /// RSA counterpart of VerifyStringSignature (added for the Connect licence client, which tries it
        /// first): the base32 signature is checked over the UTF-8 bytes of source with the embedded RSA
        /// public blob, SHA-256 and PKCS#1 padding. A key blob that does not import throws.
        /// </summary>
        public static bool VerifyStringSignatureRsa(string source, string signature)
        {
            var sig = Decode(signature);
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportCspBlob(DecriptionPublicKeyRsa);
                return rsa.VerifyData(Encoding.UTF8.GetBytes(source), sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        /// <summary>
        /// Signs with the RSA key kept in the named CSP container. Verification must open the same
        /// container name to get the same key.
        /// </summary>
        public static void SaveDocWithSignatureRsa(string strPath, string strNewPath)
        {
            var cspp = new CspParameters();
            cspp.KeyContainerName = "XML_DSIG_RSA_KEY";
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(strPath);

            using (var rsa = new RSACryptoServiceProvider(cspp))
                SignXml(doc, rsa);

            Console.WriteLine("XML file signed.");
            doc.Save(strNewPath);
        }

        public static bool VerifyDocWithSignatureRsa(string strPath)
        {
            var cspp = new CspParameters();
            cspp.KeyContainerName = "XML_DSIG_RSA_KEY";
            var doc = new XmlDocument { PreserveWhitespace = true };

            doc.Load(strPath);

            Console.WriteLine("Verifying signature...");
            bool bRet;
            using (var rsa = new RSACryptoServiceProvider(cspp))
                bRet = VerifyXml(doc, rsa);

            Console.WriteLine(bRet
                ? "The XML signature is valid."
                : "The XML signature is NOT valid.");
            return bRet;
        }

        /// <summary>
        /// Uses the embedded DSA private blob, the same key that SignString uses.
        /// </summary>
        public static void SaveDocWithSignatureDsa(string strPath, string strNewPath)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(strPath);

            using (var dsa = new DSACryptoServiceProvider())
            {
                dsa.ImportCspBlob(EncriptionPrivateKey);
                SignXml(doc, dsa);
            }

            Console.WriteLine("XML file signed.");
            doc.Save(strNewPath);
        }

        /// <summary>
        /// Checks the document against the embedded DSA public blob.
        /// </summary>
        public static bool VerifyDocWithSignatureDsa(string strPath)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(strPath);

            Console.WriteLine("Verifying signature...");
            bool bRet;

            using (var dsa = new DSACryptoServiceProvider())
            {
                dsa.ImportCspBlob(DecriptionPublicKey);
                bRet = VerifyXml(doc, dsa);
            }

            Console.WriteLine(bRet
                 ? "The XML signature is valid."
                 : "The XML signature is NOT valid.");

            return bRet;
        }

        // Sign an XML file.
        // This document cannot be verified unless the verifying
        // code has the key with which it was signed.
        static void SignXml(XmlDocument doc, AsymmetricAlgorithm key)
        {
            // Check arguments.
            if (doc == null)
                throw new ArgumentException("Doc");
            // The reference Uri is empty and an enveloped transform is added. Together they sign
            // the whole document except the Signature element that gets appended.
            if (key == null)
                throw new ArgumentException("Key");

            // Create a SignedXml object.
            var signedXml = new SignedXml(doc);

            // Add the key to the SignedXml document. 
            signedXml.SigningKey = key;

            // Create a reference to be signed.
            var reference = new Reference { Uri = "" };

            // Add an enveloped transformation to the reference.
            var env = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(env);

            // Add the reference to the SignedXml object.
            signedXml.AddReference(reference);

            // Compute the signature.
            signedXml.ComputeSignature();

            // Get the XML representation of the signature and save
            // it to an XmlElement object.
            var xmlDigitalSignature = signedXml.GetXml();

            // A document with no root element gets no Signature element, so the file is saved
            // unsigned.
            if (doc.DocumentElement != null)
                // Append the element to the XML document.
                doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));
        }

        // Verify the signature of an XML file against an asymmetric 
        // algorithm and return the result.
        static bool VerifyXml(XmlDocument doc, AsymmetricAlgorithm key)
        {
            // Check arguments.
            if (doc == null)
                throw new ArgumentException("Doc");
            if (key == null)
                throw new ArgumentException("Key");

            // Create a new SignedXml object and pass it
            // the XML document class.
            var signedXml = new SignedXml(doc);

            // Find the "Signature" node and create a new
            // XmlNodeList object.
            var nodeList = doc.GetElementsByTagName("Signature");

            // Elements are matched by the local tag name "Signature" anywhere in the document.
            // Zero matches throw instead of returning false.
            if (nodeList.Count <= 0)
            {
                throw new CryptographicException("Verification failed: No Signature was found in the document.");
            }

            // Two or more Signature elements also throw, so a document can carry only one.
            if (nodeList.Count >= 2)
            {
                throw new CryptographicException("Verification failed: More that one signature was found for the document.");
            }

            // Load the first <signature> node.  
            signedXml.LoadXml((XmlElement)nodeList[0]);
            // Check the signature and return the result.
            return signedXml.CheckSignature(key);
        }

    }
}
