/*
 * Collects certificate ids to renew, grouped by template and then by device, and later drains them
 * in rounds. Each handler call covers one template and at most one certificate per device.
 */
using Dratavo.Connect.Common.Extensions;

using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.Certificate.Renewal;

internal class CertificateRenewRawDataContainer
{
    /// <summary>
    /// Duplicate certificate ids for the same template and device collapse into a single entry in
    /// the HashSet.
    /// </summary>
    public void AddCertificateToRenew(int certificateId, int templateId, IDevice device)
    {
        var perDeviceRenewal = perTemplateRenewals
            .GetOrAdd(templateId, _ => new Dictionary<int, HashSet<int>>());

        if (!perDeviceRenewal.TryGetValue(device.Id, out var existingCertificatesToRenewPerDevice))
        {
            existingCertificatesToRenewPerDevice = new HashSet<int>();
            perDeviceRenewal.Add(device.Id, existingCertificatesToRenewPerDevice);
            // The device object is stored by id the first time it appears under a template, and a
            // later device with the same id replaces it.
            allKnownDevices[device.Id] = device;
        }

        existingCertificatesToRenewPerDevice.Add(certificateId);
    }

    public async Task SplitToActionsAsync(CertificateRenewalPerActionSplitHandler perActionSplitHandler)
    {
        // Example: template 7 has device 1 → {10, 11} and device 2 → {12}. The first round passes
        // {1:10, 2:12}, or 11 depending on HashSet order, and drops device 2. The second round
        // passes {1:11} and removes template 7.
        while (perTemplateRenewals.Count > 0)
        {
            var perTemplateRenewal = perTemplateRenewals.First();
            var devices = perTemplateRenewal.Value;

            //NOTE: Shifting data (dequeue-pattern)...
            var certIdsPerDevice = new Dictionary<int, int>();
            foreach (var perDevice in devices)
            {
                var deviceId = perDevice.Key;
                var certIds = perDevice.Value;

                var certId = certIds.First();
                certIdsPerDevice[deviceId] = certId;

                certIds.Remove(certId);
                if (certIds.Count == 0)
                {
                    // A device is removed once its set is empty, so later rounds skip it.
                    devices.Remove(deviceId);
                }
            }

            if (devices.Count == 0)
            {
                perTemplateRenewals.Remove(perTemplateRenewal.Key);
            }

            var knownDevices = certIdsPerDevice.Keys
                .Select(x => allKnownDevices[x]);

            // The handler is awaited before the next round starts.
            await perActionSplitHandler(perTemplateRenewal.Key, knownDevices, certIdsPerDevice);
        }
    }

    /// <summary>
    /// Maps template id to device id to the certificate ids still pending; SplitToActionsAsync
    /// empties it.
    /// </summary>
    private Dictionary<int, Dictionary<int, HashSet<int>>> perTemplateRenewals = new();

    /// <summary>
    /// This map is never cleared, so lookups in later rounds still find devices already removed
    /// from perTemplateRenewals.
    /// </summary>
    private Dictionary<int, IDevice> allKnownDevices = new();
}
