/*
 * Private key protection level; the default value 0 is Protected.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public enum KeyProtection
    {
        Protected = 0,
        ProtectedIfSupported = 1,
        NotProtected = 2
    }
    }
