/*
 * Describes one webhook message: name, optional id override, property interpreters (empty, not
 * null, by default), connection-status and error settings, and a SubscriberId requirement that
 * defaults to true.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities;

public class WhrMsgDefinition
{
    public string Name { get; set; }
    public string? MessageIdOverride { get; set; }
    public Dictionary<string, WhrValueInterpreter> PropertyInterpreters { get; set; } = new Dictionary<string, WhrValueInterpreter>();
    
    public string ConnectionStatusPath { get; set; }
    public string ConnectionStatusValue { get; set; }
    public string ErrorValue { get; set; }
    public bool IsSubscriberIdRequired { get; set; } = true;
}
