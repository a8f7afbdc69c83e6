/*
 * Defines a contract for objects that expose a read-only string Name.
 */
namespace Dratavo.CloudLinkAgent.NetCore.AppConfig
{
    public interface INamed
    {
        string Name { get; }
    }
}
