/*
 * Failed-action reactions; unlike ActionRetryFailReaction, this one also offers Retry as three.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities
{
    public enum ActionFailReaction
    {
        Interrupt = 0,
        Continue = 1,
        GoTo = 2,
        Retry = 3
    }
}
