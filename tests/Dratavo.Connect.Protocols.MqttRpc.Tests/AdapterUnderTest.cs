namespace Dratavo.Connect.Protocols.Tests;

/// <summary>The adapter program MqttAdapterHost starts in this test project.</summary>
internal static class AdapterUnderTest
{
    public const string Stack = "MqttRpc";
    public const string Name = "mqttrpc";
    public const string PaType = "MRPC";
}
