/*
 * Extends ResponseTemplate with two more string settings for a disconnected state.
 */
namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities
{
    public class ResponseAndDisconnectedTemplate : ResponseTemplate
    {
        public string DisconnectedToken { get; set; }
        public string DisconnectedValue { get; set; }
    }
}
