/*
 * Declares how a ProfileProperty is built from a semantic property with inherited and conversion
 * flags.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.SemanticEngine.Models.Data;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.Profiles
{
    public interface IProfilePropertyFactory
    {
        ProfileProperty Create(ISemanticProperty semanticProperty, bool isInherited, bool hasConversion);
    }
}
