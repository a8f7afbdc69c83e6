/*
 * Declares how an Action is built, either from a semantic operation with inherited and conversion
 * flags, or from a transaction reference.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Dratavo.IoT.SemanticEngine.Models.Operations;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.Profiles
{
    public interface IActionFactory
    {
        Action Create(ISemanticOperation operation, bool isInherited, bool hasConversion);
        Action Create(TransactionReference tranasaction);
    }
}
