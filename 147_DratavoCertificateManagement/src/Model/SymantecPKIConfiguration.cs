/*
 * Settings cast from PkiConfiguration for one authority type; ServiceUrl starts at a fixed default
 * endpoint unless it is overwritten.
 */
using System;

namespace Dratavo.CertificateManagement.Model;

public class SymantecPKIConfiguration : CertificationAuthorityConfiguration
{
    public Uri ServiceUrl { get; set; } = new Uri("https://pki-ws.symauth.com");
    public int CertificateFileId { set; get; }
    public string CertificateFileInfo { set; get; }

}
