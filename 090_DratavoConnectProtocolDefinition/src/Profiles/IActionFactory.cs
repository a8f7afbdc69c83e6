/*
 * Declares the factories that build profile actions and their inputs. An action comes from a
 * semantic operation, with inherited and conversion flags, or from a transaction reference. An
 * input comes from an operation input or from explicit fields.
 */
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.SemanticEngine.Models.Operations;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.Profiles
{
    public interface IActionFactory
    {
        Action Create(ISemanticOperation operation, bool isInherited, bool hasConversion);
        Action Create(TransactionReference tranasaction);
    }

    public interface IActionInputFactory
    {
        ActionInput Create(IOperationInput operationInput);
        ActionInput Create(string id, PropertyType dataType, Constraint constraint, string defaultValue, string hint, bool optional, bool secret);
    }
}
