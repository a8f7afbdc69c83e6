// Stands in for the CERTENROLLLib interop assembly (Windows CertEnroll.dll): the enum members Dratavo.Cryptography
// passes to IObjectId.InitializeFromAlgorithmName, with CertEnroll's values.
namespace CERTENROLLLib
{
    public enum ObjectIdGroupId
    {
        XCN_CRYPT_HASH_ALG_OID_GROUP_ID = 1
    }

    public enum ObjectIdPublicKeyFlags
    {
        XCN_CRYPT_OID_INFO_PUBKEY_ANY = 0
    }

    public enum AlgorithmFlags
    {
        AlgorithmFlagsNone = 0
    }
}
