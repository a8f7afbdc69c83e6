namespace Dratavo.Connect.ManagementServer.Services.LogicDistribution;

/// <summary>
/// Values are fixed because they identify subscription use cases.
/// </summary>
public enum SubscriptionUseCases
{
    /// <summary>
    /// Default value, used when no use case is set.
    /// </summary>
    Unknown = 0,
    /// <summary>
    /// Execute global silent actions on some device. Its only enabled if the database flag GlobalActions table is set.
    /// </summary>
    GlobalActionFiringService = 1,
    /// <summary>
    /// Executes actions on a device
    /// </summary>
    ActionFiringService = 2,
    /// <summary>
    /// Manages the device certificates renewal
    /// </summary>
    DeviceCertificateRenewalService = 3
}
