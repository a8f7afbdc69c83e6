/*
 * Declares how a StateProperty is built from an id, its profile property and a string value.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Models.State;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.State
{
    public interface IStatePropertyFactory
    {
        StateProperty Create(string id, IProfileProperty profileProperty, string value);
    }
}
