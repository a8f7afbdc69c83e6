/*
 * Marker singleton for both reaction interfaces; the private constructor makes Instance its only
 * object.
 */
namespace Dratavo.Connect.ManagementServer.Rules.Engine2
{
    public class ActionFlowReactionContinue : IRetryFailFlowReaction, IFailFlowReaction
    {
        ActionFlowReactionContinue()
        {
        }

        public static readonly ActionFlowReactionContinue Instance = new();
    }
}
