/*
 * Declares a factory that derives a resource type from a data type plus its readable and writable
 * flags.
 */
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.SemanticEngine.Models.Data;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.Profiles
{
    public interface IResourceTypeFactory
    {
        ResourceType Create(IDataType dataType, bool readable, bool writable);
    }
}
