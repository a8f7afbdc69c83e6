/*
 * Lists seven feature codes numbered 1 to 7, four of which name authentication factors; zero, the
 * enum default, names no feature.
 */
namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// Feature LkUp
    /// </summary>
    public enum FeatureLkUp
    {
        IMPORTDIRECTORYUSERS = 1,
        DUOAUTHENTICATIONFACTOR = 2,
        EMAILAUTHENTICATIONFACTOR = 3,
        GOOGLEAUTHENTICATIONFACTOR = 4,
        ADDTHIRDPARTYAPPLICATIONS = 5,
        MICROSOFTAUTHENTICATIONFACTOR = 6,
        MSPSUPPORT = 7,
    }
}
