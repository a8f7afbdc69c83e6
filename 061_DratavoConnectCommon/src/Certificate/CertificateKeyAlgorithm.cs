/*
 * The public key algorithm of a certificate; Unknown is the zero default.
 */
namespace Dratavo.Connect.Common.Certificate;

public enum CertificateKeyAlgorithm
{
	Unknown,
	Rsa,
	Ecdsa
}
