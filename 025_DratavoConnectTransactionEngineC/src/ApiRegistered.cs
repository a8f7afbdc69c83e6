/*
 * Payload of IncomingManagementServerMessage.ApiRegistered; its four strings are plain properties
 * with no checks, so any may be null.
 */
namespace Dratavo.Connect.TransactionEngine.Communication;

public class ApiRegistered
{
    public string ProtocolAdapterInternalId
    {
        get; set;
    }

    public string ProtocolInternalId
    {
        get; set;
    }

    public string ProtocolInstanceAddress
    {
        get; set;
    }

    public string RegisterAPISettingsJson
    {
        get; set;
    }
}
