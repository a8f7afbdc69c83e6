/*
 * Credential kinds for a protocol: None at zero, then three specific kinds.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public enum ProtocolCredentialType
    {
        None = 0,
        SatoUsernameAndPassword,
        SnmpCommunityStrings,
        OnvifUsernamesAndPasswords
    }
}
