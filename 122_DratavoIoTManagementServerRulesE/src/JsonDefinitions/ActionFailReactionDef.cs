/*
 * Four reactions to a failed action; of the two reaction sets, only this one includes Retry.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions;

public enum ActionFailReactionDef
{
    Interrupt,
    Continue,
    GoTo,
    Retry
}
