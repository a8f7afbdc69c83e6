/*
 * Contract for converting objects to bytes and back, with certificates and a string map of proto
 * message attributes passed along. Deserialize takes the target type and returns the object paired
 * with certificates.
 */
using Google.Protobuf.Collections;
using Dratavo.NetCore.X509.Abstractions;
using System;

namespace Dratavo.CloudLink.Server
{
    public interface ICloudLinkAgentBinarySerializer
    {
        Tuple<object, CryptographyCertificates> Deserialize(Type type, byte[] data, MapField<string, string> protoMessageAttributes);

        byte[] Serialize(object obj, CryptographyCertificates cryptographyCertificates, MapField<string, string> protoMessageAttributes);
    }
}
