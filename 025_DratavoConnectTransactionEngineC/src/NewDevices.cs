namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// The class of a new device.
/// </summary>
public class NewDevices
{
    /// <summary>
    /// Gets or sets the devices.
    /// </summary>
    /// <value>
    /// The devices.
    /// </value>
    public List<NewDevice> Devices { get; set; } = new List<NewDevice>();

    /// <summary>
    /// Returns a <see cref="string" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="string" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        // Only the count is logged. Devices starts empty, so a new instance logs #Devices:0.
        return $"{nameof(NewDevices)} #{nameof(Devices)}:{Devices.Count}";
    }
}
