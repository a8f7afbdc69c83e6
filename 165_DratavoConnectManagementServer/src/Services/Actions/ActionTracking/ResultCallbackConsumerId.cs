namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

/// <summary>
/// The values are explicit and must stay stable if they are stored or compared as numbers.
/// </summary>
public enum ResultCallbackConsumerId
{
    CertificateActionFiringService = 0,
    ActionScheduler = 1,
    AutoDiscoverDeviceService = 2,
};
