/*
 * The three outcomes a device action can report: success, failure or cancellation.
 */
namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow;

internal enum DeviceActionResponse
{
    Success,
    Failure,
    Cancelled
}
