namespace Dratavo.Connect.Simulators.Common.Mqtt;

/// <summary>
/// Alert message base class
/// </summary>
public abstract class Alert
{

    /// <summary>
    /// Default Constructor
    /// </summary>
    protected Alert()
    {
    
    }
}
