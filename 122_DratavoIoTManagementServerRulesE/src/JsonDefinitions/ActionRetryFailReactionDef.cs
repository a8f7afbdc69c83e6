/*
 * Reactions once retries fail; Retry is absent, unlike in ActionFailReactionDef.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions;

public enum ActionRetryFailReactionDef
{
    Interrupt,
    Continue,
    GoTo
}
