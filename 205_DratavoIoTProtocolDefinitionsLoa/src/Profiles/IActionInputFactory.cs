/*
 * Declares how an ActionInput is built, either from an operation input or from its id, data type,
 * constraint, default, hint, optional and secret settings.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.SemanticEngine.Models.Operations;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.Profiles
{
    public interface IActionInputFactory
    {
        ActionInput Create(IOperationInput operationInput);
        ActionInput Create(string id, PropertyType dataType, Constraint constraint, string defaultValue, string hint, bool optional, bool secret);
    }
}
