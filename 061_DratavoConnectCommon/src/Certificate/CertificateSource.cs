/*
 * Where a certificate came from: generated, loaded from a file, or taken from the trust store.
 */
namespace Dratavo.Connect.Common.Certificate;

public enum CertificateSource
{
	Generated,
	File,
	TrustStore
}
