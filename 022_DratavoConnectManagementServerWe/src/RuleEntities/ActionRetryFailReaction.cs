/*
 * Same first three names and values as ActionFailReaction, without Retry.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities
{
    public enum ActionRetryFailReaction
    {
        Interrupt = 0,
        Continue = 1,
        GoTo = 2
    }
}
