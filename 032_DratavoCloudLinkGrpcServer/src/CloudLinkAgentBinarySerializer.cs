using Google.Protobuf.Collections;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Server;
using Dratavo.NetCore.X509.Abstractions;
using Dratavo.NetStandard.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.CloudLink.GrpcServer
{
    /// <summary>
    /// Deserializes the wire model into the generic args object
    /// </summary>
    /// <remarks>
    /// This adapter allow CLA and the SCL server to pack custom payload on top of a known wire model
    /// </remarks>
    public sealed class CloudLinkAgentBinarySerializer : ICloudLinkAgentBinarySerializer
    {
        private readonly IBinarySerializer _serializer;
        private readonly Func<IDictionary<string, CryptographyCertificates>> _cryptographyCertificates;

        public CloudLinkAgentBinarySerializer(IBinarySerializer binarySerializer, Func<IDictionary<string, CryptographyCertificates>> certificateProvider)
        {
            _serializer = binarySerializer ?? throw new ArgumentNullException(nameof(binarySerializer));
            _cryptographyCertificates = certificateProvider ?? throw new ArgumentNullException(nameof(certificateProvider));
        }

        public Tuple<object, CryptographyCertificates> Deserialize(Type type, byte[] data, MapField<string, string> protoMessageAttributes)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            GetAttributeValues(out var requestDeliveryType, out var filter, protoMessageAttributes);

            // A message counts as started by the agent only when Filter is non-empty and
            // DeliveryType is exactly the name of RequestDeliveryType.Immediate. A missing
            // attribute counts as not agent-initiated.
            var isRequestInitiatedFromCla = !string.IsNullOrEmpty(filter) && requestDeliveryType == RequestDeliveryType.Broadcast.ToString();
            
            return DeserializeRequest(type, data, isRequestInitiatedFromCla);
        }

        public byte[] Serialize(object obj, CryptographyCertificates cryptographyCertificates, MapField<string, string> protoMessageAttributes)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            if (cryptographyCertificates == null)
            {
                throw new ArgumentNullException(nameof(cryptographyCertificates));
            }

            GetAttributeValues(out var requestDeliveryType, out var filter, protoMessageAttributes);

            var isRequestInitiatedFromCla = !string.IsNullOrEmpty(filter) && requestDeliveryType == RequestDeliveryType.Broadcast.ToString();
            
            return SerializeRequest(obj, cryptographyCertificates, isRequestInitiatedFromCla);
        }

        /// <summary>
        /// Missing keys leave the out values null; a null map would fail here.
        /// </summary>
        private void GetAttributeValues(out string? requestDeliveryType, out string? filter, MapField<string, string> attributes)
        {
           attributes.TryGetValue("DeliveryType", out requestDeliveryType);
           attributes.TryGetValue("Filter", out filter);
        }

        private Tuple<object, CryptographyCertificates> DeserializeRequest(Type type, byte[] data, bool isRequestInitiatedFromCla)
        {
            var exceptions = new List<Exception>();
            // Each certificate set is tried in turn and the first that decrypts, passes its
            // signature check and deserializes wins. The result depends on the provider's
            // enumeration order when more than one set would succeed.
            var allCertificates = _cryptographyCertificates();

            //As of today, CryptographyCertificates has only 2 key pairs - signing certificate and decryption certificate. Each has one public key and 
            //one private key. SCL server uses signing and decryption certificate.
            //Public key is used during decryption for signature verification and private key is used during signing. 
            //So in a scenario where request is initiated from CLA, SCL server has to use agent's certificate (public key) for decrypting the request and verifying the signature 
            //and its own certificate (private key) for signature.
            foreach (var certificate in allCertificates)
            {
                try
                {
                    var updatedCertificates = BuildCertificateObject(isRequestInitiatedFromCla, certificate.Value);

                    var message = _serializer.Deserialize(type, updatedCertificates.DecryptCheckSignature(data));
                    // Returns the certificate set that worked so a reply can be serialized with
                    // the same certificates.
                    return new Tuple<object, CryptographyCertificates>(message, updatedCertificates);
                }
                catch (Exception exception)
                {
                    exceptions.Add(exception);
                }
            }

            // Reached only when every set fails, including when the provider returns none; the
            // exception then carries one inner exception per attempt.
            throw new AggregateException("Not able to deserialize request", exceptions);
        }

        private byte[] SerializeRequest(object obj, CryptographyCertificates cryptographyCertificates, bool isRequestInitiatedFromCla)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            if (cryptographyCertificates == null)
            {
                throw new ArgumentNullException(nameof(cryptographyCertificates));
            }

            //As of today, CryptographyCertificates has only 2 key pairs - signing certificate and decryption certificate. Each has one public key and 
            //one private key. SCL server uses signing and decryption certificate.
            //Public key is used during decryption for signature verification and private key is used during signing. 
            //So in a scenario where request is initiated from CLA, SCL server has to use its own certificate (private key) for signature 
            //and agent's certificate (public key) for encryption.
            var updatedCertificates = BuildCertificateObject(isRequestInitiatedFromCla, cryptographyCertificates);

            var binaryData = _serializer.Serialize(obj);
            // The payload is signed and then encrypted, the reverse of DecryptCheckSignature on
            // the receiving side.
            return updatedCertificates.SignEncrypt(binaryData);
        }

        /// <summary>
        /// Returns the given object unchanged unless the message was started by the agent.
        /// </summary>
        private CryptographyCertificates BuildCertificateObject(bool isRequestInitiatedFromCla, CryptographyCertificates value)
        {
            if (!isRequestInitiatedFromCla)
            {
                return value;
            }

            //Since request is initiated from CLA, reverse the certificates
            return new CryptographyCertificates(value.SigningCertificate! /*SCL server signing certificate*/,
                value.DecryptionCertificate! /*SCL server decryption certificate*/, value.SigningCertificate! /*Agent signing certificate*/,
                value.DecryptionCertificate! /*Agent decryption certificate*/);
        }
    }
}
