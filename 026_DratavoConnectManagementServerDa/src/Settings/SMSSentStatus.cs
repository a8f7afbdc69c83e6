/*
 * SMS send result; SendAttempted is 0 and Exception is 3.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Settings
{
    public enum SMSSentStatus
    {
        SendAttempted = 0,
        MaxLimitError,
        InvalidLicense,
        Exception,
    }
}
