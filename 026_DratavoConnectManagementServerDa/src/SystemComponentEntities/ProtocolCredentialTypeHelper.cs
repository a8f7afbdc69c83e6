using Dratavo.Connect.ProtocolDefinitions.Parser;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

/// <summary>
/// Helper for <see cref="ProtocolCredentialType"/>.
/// </summary>
public static class ProtocolCredentialTypeHelper
{
    /// <summary>
    /// Creates a value of type <see cref="ProtocolCredentialType"/> from its parser protocol definitions counterpart.
    /// </summary>
    /// <param name="parserType"><see cref="ProtocolCredentialType"/> in the format of parser protocol definitions</param>
    /// <returns>Instance of <see cref="ProtocolCredentialType"/>.</returns>
    public static ProtocolCredentialType CreateFrom(Dratavo.Connect.ProtocolDefinitions.Parser.ProtocolCredentialType parserType)
    {
        // Maps the parser enum onto the same-named local enum value by value. A parser value with
        // no case here throws ArgumentException, so adding a credential type to the parser also
        // needs a new case here.
        return parserType switch
        {
            Dratavo.Connect.ProtocolDefinitions.Parser.ProtocolCredentialType.None => ProtocolCredentialType.None,
            Dratavo.Connect.ProtocolDefinitions.Parser.ProtocolCredentialType.SatoUsernameAndPassword => ProtocolCredentialType.SatoUsernameAndPassword,
            Dratavo.Connect.ProtocolDefinitions.Parser.ProtocolCredentialType.SnmpCommunityStrings => ProtocolCredentialType.SnmpCommunityStrings,
            Dratavo.Connect.ProtocolDefinitions.Parser.ProtocolCredentialType.OnvifUsernamesAndPasswords => ProtocolCredentialType.OnvifUsernamesAndPasswords,
            _ => throw new ArgumentException($"Cannot create {nameof(ProtocolCredentialType)} due to unknown value {parserType.ToString()}.")
        };
    }
}
