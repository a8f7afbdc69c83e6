using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

namespace Dratavo.Connect.ManagementServer.Services.Certificate.Renewal;

internal class CertificatesRenewalContextBagItem : IActionContextBagItem
{
    public int? UserId { get; private set; }

    public string ActionName { get; private set; }

    /// <summary>
    /// A null mapping becomes empty, so lookups just return false.
    /// </summary>
    public CertificatesRenewalContextBagItem(int? userId, string actionName, Dictionary<int, int> deviceIdToCertificateIdMapping)
    {
        UserId = userId;
        ActionName = actionName;
        this.deviceIdToCertificateIdMapping = deviceIdToCertificateIdMapping ?? new Dictionary<int, int>();
    }

    /// <summary>
    /// Very important not to call this for same device multiple times.
    /// This prevent bugs fast when action creation result is enumerated multiple times...
    /// </summary>
    public bool TryGetCertificateIdByDeviceId(int deviceId, bool forget, out int certificateId)
    {
        // With forget set, the entry is removed on read, so a second lookup for the same device
        // fails. This keeps a repeated enumeration from reusing one certificate ID.
        if (forget)
        {
            return deviceIdToCertificateIdMapping.Remove(deviceId, out certificateId);
        }

        return deviceIdToCertificateIdMapping.TryGetValue(deviceId, out certificateId);
    }

    private Dictionary<int, int> deviceIdToCertificateIdMapping;
}
