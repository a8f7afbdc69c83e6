/*
 * Plain settable container for a byte count, an offset-aware timestamp and two thumbprint strings.
 */
using System;

namespace Dratavo.IoT.FileStoreService;

public class UpdateHealthDto
{
    public long MemoryUsageInBytes { get; set; }

    public DateTimeOffset Timestamp { get; set; }

    public string HttpsCertificateThumbprint { get; set; }

    public string RootCertificateThumbprint { get; set; }
}
