/*
 * Carries one certificate's id, file name, thumbprint, root thumbprint, classification enums, key
 * algorithm, optional key length and raw bytes. Reference members and the key length may be null.
 */
namespace Dratavo.Connect.Common.Certificate;

public class CertificateInstallerDto
{
	public int Id { get; set; }
	public string? FileName { get; set; }
	public string? Thumbprint { get; set; }
	public string? RootThumbprint { get; set; }
	public CertificateType CertificateType { get; set; }
	public Protocol Protocol { get; set; }
	public ComponentType Component { get; set; }
	public CertificateSource CertificateSource { get; set; }
	public CertificateKeyAlgorithm KeyAlgorithm { get; set; }
	public int? KeyLengthBits { get; set; }
	public byte[]? CertificateBytes { get; set; }
}
