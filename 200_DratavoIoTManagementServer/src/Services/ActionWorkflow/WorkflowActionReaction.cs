/*
 * Lists the reactions a workflow action can take, including two go-to variants.
 */
namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow;

internal enum WorkflowActionReaction
{
    Continue,
    Interrupt,
    Cancel,
    GoTo,
    GoToOverLimit
}
