/*
 * Reports the certificate deployment status for one device as an action result item, with an
 * optional error message that defaults to null.
 */
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;

namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;

public class DeviceCertificateResultItem : ActionResultItem
{
    public DeploymentStatus Status { get; }
    public int DeviceId { get; }
    public string? ErrorMessage { get; }

    public DeviceCertificateResultItem(
        int deviceId, DeploymentStatus status, string? errorMessage = null)
    {
        DeviceId = deviceId;
        Status = status;
        ErrorMessage = errorMessage;
    }
}
