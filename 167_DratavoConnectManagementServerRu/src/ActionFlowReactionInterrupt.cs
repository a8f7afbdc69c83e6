/*
 * A second marker singleton for both reaction interfaces; only Instance exists, so callers can
 * compare by reference.
 */
namespace Dratavo.Connect.ManagementServer.Rules.Engine2
{
    public class ActionFlowReactionInterrupt : IRetryFailFlowReaction, IFailFlowReaction
    {
        ActionFlowReactionInterrupt()
        {
        }

        public static readonly ActionFlowReactionInterrupt Instance = new();
    }
}
