/*
 * Failure reasons for a request; None, as zero, is the default.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public enum ActionRequestFailureReasons
{
    None,
    Expired,
    Overloading
}
