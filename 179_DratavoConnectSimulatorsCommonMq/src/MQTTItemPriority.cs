namespace Dratavo.Connect.Simulators.Common.Mqtt;

/// <summary>
/// Priorities that Connect alerts carry (<see cref="ConnectAlert.Priority"/>); the IoT sensor
/// simulator sent the same values as bare numbers: 2 for a low battery, 3 for a software fault.
/// </summary>
public static class MQTTItemPriority
{
    public const int Default = 2;

    public const int High = 3;
}
