/*
 * Adds DisconnectedToken and DisconnectedValue strings to the inherited ResponseTemplate
 * properties.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    /// <inheritdoc />
    public class ResponseAndDisconnectedTemplate : ResponseTemplate
    {
       public string DisconnectedToken { get; set; }

       public string DisconnectedValue { get; set; }
    }
}
