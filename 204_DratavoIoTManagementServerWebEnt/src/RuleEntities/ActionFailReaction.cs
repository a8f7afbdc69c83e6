/*
 * What a rule does when an action fails, including GoTo and Retry.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    public enum ActionFailReaction
    {
        Interrupt,

        Continue,

        GoTo,

        Retry
    }
}
