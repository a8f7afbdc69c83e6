/*
 * Carries a certificate as Base64 text, along with its type, file name, password, protocol, both
 * thumbprints and a trust-store flag that defaults to false.
 */
namespace Dratavo.Connect.Common.Certificate;

public class CertificateBase64Dto
{
	public CertificateType CertificateType { get; set; }

	public string ContentBase64 { get; set; }

	public string FileName { get; set; }

	public string Password { get; set; }

	public Protocol Protocol { get; set; }

	public string RootCertificateThumbprint { get; set; }

	public string Thumbprint { get; set; }

	public bool IsFromTrustStore { get; set; } = false;
}
