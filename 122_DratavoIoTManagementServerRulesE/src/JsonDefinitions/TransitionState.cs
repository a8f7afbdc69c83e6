/*
 * Five transition states, declared without an access modifier and so internal to this assembly.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions;

enum TransitionState
{
    ALWAYSALLOWED,
    ALLOWED,
    BLOCKED,
    RESET,
    IRRELEVANT
}
