/*
 * Holds a protocol adapter id, instance id and instance address as fields visible only inside this
 * assembly.
 */
namespace Dratavo.IoT.ManagementServer.Services.Database;

public class ProtocolLookup
{
    public ProtocolLookup()
    {
    }

    internal int protocolAdapterId;

    internal int protocolInstanceId;

    internal string protocolInstanceAddress;
}
