/*
 * Declares a factory that creates a state property from an id, the profile property it describes
 * and a value string.
 */
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Models.State;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.State
{
    public interface IStatePropertyFactory
    {
        StateProperty Create(string id, IProfileProperty profileProperty, string value);
    }
}
