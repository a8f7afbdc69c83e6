/*
 * Outcome of one device operation, with status, description and action response, possibly null.
 */
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public record struct DeviceActionResult(DeviceActionResultStatus DeviceActionResultStatus, string ResultDescription, ActionResponse ActionResponseInfo);
