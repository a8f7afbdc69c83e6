/*
 * Declares a factory that maps a semantic operation input to the input type used by actions.
 */
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.SemanticEngine.Models.Operations;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.Profiles
{
    public interface IActionTypeFactory
    {
        ActionInputType Create(IOperationInput input);
    }
}
