namespace Dratavo.Connect.Protocols.Tests;

/// <summary>The adapter program MqttAdapterHost starts in this test project.</summary>
internal static class AdapterUnderTest
{
    public const string Stack = "Mqtt";
    public const string Name = "mqtt";
    public const string PaType = "MQTT";
}
