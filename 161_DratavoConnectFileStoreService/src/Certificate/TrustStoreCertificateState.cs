namespace Dratavo.Connect.Common.Certificate;

/// <summary>
/// Whether one service instance finds the given HTTP certificates in its trust store; RequestFailed
/// marks an instance that could not be asked.
/// </summary>
public class TrustStoreCertificateState
{
    public string ComponentFqdn { get; set; }
    public ComponentType ComponentType { get; set; }
    public bool IsPresentInTrustStore { get; set; }
    public bool RequestFailed { get; set; }
}
