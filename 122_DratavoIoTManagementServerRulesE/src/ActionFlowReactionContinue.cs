namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

// Represents a reaction to an action fail: Continue
public class ActionFlowReactionContinue : IRetryFailFlowReaction
{
    //  Private constructor to prevent instantiation, for only one instance
    private ActionFlowReactionContinue()
    {
    }

    // The single instance of the class
    public static readonly ActionFlowReactionContinue Instance = new ActionFlowReactionContinue();
}
