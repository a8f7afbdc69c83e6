/*
 * Lists three certificate roles numbered 1 to 3; zero names none.
 */
namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// LK: ACT_TOKENCERT_TYPE
    /// </summary>
    public enum CertificateTypeEnum
    {
        ROOTCA = 1,
        SIGNING = 2,
        ENCRYPTION = 3,
    }
}
