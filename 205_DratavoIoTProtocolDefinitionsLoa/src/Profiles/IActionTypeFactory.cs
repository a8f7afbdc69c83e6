/*
 * Declares how an ActionInputType is built from an operation input.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.SemanticEngine.Models.Operations;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.Profiles
{
    public interface IActionTypeFactory
    {
        ActionInputType Create(IOperationInput input);
    }
}
