/*
 * Credential schemes a protocol can use; None is 0, and the three named schemes take 1 to 3.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public enum ProtocolCredentialType
    {
        None = 0,
        SatoUsernameAndPassword = 1,
        SnmpCommunityStrings = 2,
        OnvifUsernamesAndPasswords = 3
    }
}
