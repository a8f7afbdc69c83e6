/*
 * Reaction when retrying fails; it mirrors ActionFailReaction without Retry, with equal numeric
 * values.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities.RuleEntities
{
    public enum ActionRetryFailReaction
    {
        Interrupt,

        Continue,

        GoTo
    }
}
