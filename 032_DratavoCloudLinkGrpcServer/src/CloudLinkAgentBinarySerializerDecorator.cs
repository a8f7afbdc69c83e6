using System;
using System.Collections.Generic;
using Dratavo.CloudLink.Server;
using Dratavo.NetCore.X509.Abstractions;
using Dratavo.NetStandard.Abstractions;

namespace Dratavo.CloudLink.GrpcServer
{
    /// <summary>
    /// The binary serializer for <see cref="ICloudLinkAgentBinarySerializer"/>.
    /// </summary>
    public sealed class CloudLinkAgentBinarySerializerDecorator : ICloudLinkAgentBinarySerializer
    {
        readonly IBinarySerializer _serializer;
        readonly Func<IDictionary<string, CryptographyCertificates>> _cryptographyCertificates;

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudLinkAgentBinarySerializerDecorator"/> class.
        /// </summary>
        /// <param name="binarySerializer">The binary serializer.</param>
        /// <param name="certificateProvider">The cryptography Certificates.</param>
        public CloudLinkAgentBinarySerializerDecorator(IBinarySerializer binarySerializer,
            Func<IDictionary<string, CryptographyCertificates>> certificateProvider)
        {
            _serializer = binarySerializer ?? throw new ArgumentNullException(nameof(binarySerializer));
            _cryptographyCertificates = certificateProvider ?? throw new ArgumentNullException(nameof(certificateProvider));
        }

        /// <summary>
        /// Deserializes the object.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The deserialized object.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// An argument is null.
        /// </exception>
        public Tuple<object, CryptographyCertificates> Deserialize(Type type, byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The provider is invoked on every call, so certificate sets added or removed between
            // calls take effect without rebuilding this decorator. Sets are tried in the
            // dictionary's enumeration order and the first that succeeds wins; an empty dictionary
            // yields null.
            foreach (var certificates in _cryptographyCertificates.Invoke())
            {
                try
                {
                    // Decryption, signature check and deserialization share one try, so a failure
                    // in any of them moves on to the next set.
                    var obj = _serializer.Deserialize(type, certificates.Value.DecryptCheckSignature(data));

                    return new Tuple<object, CryptographyCertificates>(obj, certificates.Value);
                }
#pragma warning disable CA1031 // Do not catch general exception types, because not sure which exception will be trowed.
                catch (Exception)
#pragma warning restore CA1031 // Do not catch general exception types.
                {
                    // Any exception means this set does not match the data; it is discarded and
                    // not rethrown, so callers cannot tell a wrong set from corrupt data.
                    continue;
                }
            }

            // Null, not an exception, signals that no set could read the data; callers must check
            // for it.
            return null;
        }

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="cryptographyCertificates">The CryptographyCertificates.</param>
        /// <returns>
        /// The serialized object.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// An argument is null.
        /// </exception>
        public byte[] Serialize(object obj, CryptographyCertificates cryptographyCertificates)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            if (cryptographyCertificates == null)
            {
                throw new ArgumentNullException(nameof(cryptographyCertificates));
            }

            // Serialization happens before signing and encryption, the reverse of Deserialize, so
            // the other side can undo the steps in order.
            return cryptographyCertificates.SignEncrypt(_serializer.Serialize(obj));
        }
    }
}
