/*
 * Service URL and file identifier for one PKI configuration subtype.
 */
using System;

namespace Dratavo.CertificateManagement.Model;

public class VeriSignConfiguration : CertificationAuthorityConfiguration
{
    public Uri ServiceUrl { get; set; }

    public int CertificateFileId { set; get; }
}
