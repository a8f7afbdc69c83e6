using System;
using ParserProtocolCredentialType = Dratavo.IoT.ProtocolDefinitions.Parser.ProtocolCredentialType;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// Object for sharing Credential Type helper methods.
    /// </summary>
    public static class ProtocolCredentialTypeHelper
    {
        /// <summary>
        /// Creates a ProtocolCredentialType from a ParserProtocolCredentialType.
        /// </summary>
        /// <param name="parserType">
        /// The ParserProtocolCredentialType to be converted.
        /// </param>
        /// <returns>
        /// The corresponding ProtocolCredentialType.
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// Thrown when the parserType is not a valid ParserProtocolCredentialType.
        /// </exception>
        public static ProtocolCredentialType CreateFrom(ParserProtocolCredentialType parserType) =>
            parserType switch
            {
                ParserProtocolCredentialType.None => ProtocolCredentialType.None,
                ParserProtocolCredentialType.UsernameAndPassword => ProtocolCredentialType.SatoUsernameAndPassword,
                ParserProtocolCredentialType.CommunityStrings => ProtocolCredentialType.SnmpCommunityStrings,
                ParserProtocolCredentialType.UsernamesAndPasswords => ProtocolCredentialType.OnvifUsernamesAndPasswords,
                _ => throw new ArgumentException($"Cannot create {nameof(ProtocolCredentialType)} due to unknown value {parserType.ToString()}.")
            };
    }
}
