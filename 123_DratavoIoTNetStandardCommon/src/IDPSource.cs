/*
 * Identity provider sources with explicit values 0, 1 and 2.
 */
namespace Dratavo.IoT.NetStandardCommon
{
    public enum IDPSource
    {
        Local = 0,
        DRATAVO_Identity = 1,
        Saml = 2
    }
}
