namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// This class is used to transfer protocol plugins.
/// </summary>
public class ProtocolDefinitions
{
    /// <summary>
    /// Gets or sets the definitions.
    /// </summary>
    /// <value>
    /// The definitions.
    /// </value>
    public List<ProtocolDefinition> Definitions { get; set; } = new List<ProtocolDefinition>();

    /// <summary>
    /// Returns a <see cref="string" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="string" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        // Only the count is logged. Definitions starts as an empty list, so a new instance logs
        // #Definitions:0.
        return $"{nameof(ProtocolDefinitions)} #{nameof(Definitions)}:{Definitions.Count}";
    }
}
