using System;
using Dratavo.NetCore.X509.Abstractions;
using Dratavo.NetStandard.Abstractions;

namespace Dratavo.NetCore.X509;

/// <summary>Decorates an instance of <see cref="IBinarySerializer"/> to sign and encrypt serialized data.</summary>
public sealed class BinarySerializerCertificatesCryptographyDecorator : IBinarySerializer
{
	private readonly IBinarySerializer _serializer;
	private readonly CryptographyCertificates _certificates;

	/// <summary>Decorates an <see cref="IBinarySerializer"/> to sign and encrypt serialized data.</summary>
	/// <param name="serializer">The serializer to decorate.</param>
	/// <param name="certificates">The certificates to use to perform SIGN and ENCRYPT | DECRYPT and CHECK SIGNATURE.</param>
	public BinarySerializerCertificatesCryptographyDecorator(IBinarySerializer serializer, CryptographyCertificates certificates)
	{
		_serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
		_certificates = certificates ?? throw new ArgumentNullException(nameof(certificates));
	}

	/// <inheritdoc />
	public byte[] Serialize(object obj)
	{
		// The inner serializer runs first and its bytes are signed and then encrypted, so whatever
		// reaches storage or the wire is only ever the encrypted envelope.
		return _certificates.SignEncrypt(_serializer.Serialize(obj));
	}

	/// <inheritdoc />
	public object Deserialize(Type type, byte[] data)
	{
		// Reverses Serialize: decrypt, verify the signature, and only then hand the content to the
		// inner serializer; a failed check throws before any deserialization happens.
		return _serializer.Deserialize(type, _certificates.DecryptCheckSignature(data));
	}
}
