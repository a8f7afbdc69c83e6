/*
 * Decorates an inner IBinarySerializer, which CloudLinkConnectionFactory supplies as a
 * JsonBinarySerializer, so that each outgoing object is serialized and then signed and encrypted,
 * and each incoming payload is decrypted and verified before the inner serializer parses it.
 */
using Serilog;
using Dratavo.NetStandard.Abstractions;
using System;
using System.Reflection;
using Dratavo.Connect.CloudLinkIntegration.Cryptography;

namespace Dratavo.Connect.CloudLinkIntegration.Serializer;

/// <summary>
/// Represents a binary serializer with certificate cryptography.
/// </summary>
public class BinarySerializerWithCertificatesCryptography : IBinarySerializer
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly IBinarySerializer serializer;
    private readonly CloudLinkAgentCertificates certificates;

    /// <summary>
    /// Initializes a new instance of the <see cref="BinarySerializerWithCertificatesCryptography"/> class.
    /// </summary>
    /// <param name="serializer">The inner serializer.</param>
    /// <param name="certificates">The certificates used to sign, encrypt, decrypt and validate messages.</param>
    public BinarySerializerWithCertificatesCryptography(
        IBinarySerializer serializer,
        CloudLinkAgentCertificates certificates)
    {
        this.serializer = serializer;
        this.certificates = certificates;
        // Logging the set renders its ToString, which lists the thumbprints of all four
        // certificates.
        Log.Debug("Using certificate set: {CloudLinkAgentCertificates}", this.certificates);
    }

    /// <inheritdoc />
    public byte[] Serialize(object obj)
    {
        try
        {
            return certificates.SignEncrypt(serializer.Serialize(obj));
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when serializing message to CLA");
            // The exception is rethrown with its original stack, so the caller sees the send fail.
            throw;
        }
    }

    /// <inheritdoc />
    public object Deserialize(Type type, byte[] data)
    {
        // The empty check sits outside the try block, so this exception reaches the caller instead
        // of turning into null.
        if (data.Length is 0)
        {
            throw new InvalidOperationException("Received empty payload from Broker. No Cloud Link Agent available");
        }

        try
        {
            return serializer.Deserialize(type, certificates.DecryptCheckSignature(data));
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when deserializing message from CLA");
            // Any decryption, signature or parse failure is logged and yields null rather than an
            // exception.
            return null;
        }
    }
}
