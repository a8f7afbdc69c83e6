namespace Dratavo.Connect.Simulators.Common.Mqtt;

/// <summary>
/// Message format for communication between Radar and Device.
/// </summary>
public abstract class Message
{
    /// <summary>
    /// Default Constructor
    /// </summary>
    protected Message()
    {
    }
}
