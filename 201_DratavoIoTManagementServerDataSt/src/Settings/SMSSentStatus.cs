/*
 * Outcomes of an SMS send; zero means the send was attempted.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Settings
{
    public enum SMSSentStatus
    {
        SendAttempted = 0,
        MaxLimitError,
        InvalidLicense,
        Exception
    }
}
