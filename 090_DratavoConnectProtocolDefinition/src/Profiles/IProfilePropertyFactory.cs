/*
 * Declares a factory that turns a semantic property into a profile property with inherited and
 * conversion flags.
 */
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.SemanticEngine.Models.Data;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.Profiles
{
    public interface IProfilePropertyFactory
    {
        ProfileProperty Create(ISemanticProperty semanticProperty, bool isInherited, bool hasConversion);

    }
}
