/*
 * Declares how a ResourceType is built from a simple data type and access flags.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.SemanticEngine.Models.Data;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.Profiles
{
    public interface IResourceTypeFactory
    {
        ResourceType Create(ISimpleDataType simpleDataType, bool readable, bool writable);
    }
}
