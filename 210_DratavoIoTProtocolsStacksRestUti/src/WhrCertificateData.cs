/*
 * Holds optional certificate info with its transaction id, API id and certificate action status.
 */
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Protocols.Utilities.Messages;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities;

public class WhrCertificateData
{
    public CertificateInfo? CertInfo { get; set; }
    public uint TransactionId { get; set; }
    public string ApiId { get; set; }
    public CertActionStatus Status { get; set; }
}
