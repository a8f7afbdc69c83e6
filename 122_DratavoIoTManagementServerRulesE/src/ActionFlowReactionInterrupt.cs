namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

// Represents a reaction to an action fail: Interrupt (halt the whole rule)
public class ActionFlowReactionInterrupt : IRetryFailFlowReaction
{
    //  Private constructor to prevent instantiation, for only one instance
    private ActionFlowReactionInterrupt()
    {
    }

    // The single instance of the class
    public static readonly ActionFlowReactionInterrupt Instance = new ActionFlowReactionInterrupt();
}
