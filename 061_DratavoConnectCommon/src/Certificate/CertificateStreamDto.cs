/*
 * Carries a certificate's type, file name, password and content as an in-memory stream.
 */
using System.IO;

namespace Dratavo.Connect.Common.Certificate;

public class CertificateStreamDto
{
	public CertificateType CertificateType { get; set; }

	public MemoryStream Content { get; set; }

	public string FileName { get; set; }

	public string Password { get; set; }
}
