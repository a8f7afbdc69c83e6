/*
 * Numbers fifteen integrated application types from 1 to 15 without gaps; since each value is
 * explicit, reordering members keeps every code, and zero names none.
 */
namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// LK:ACT_APPLICATIONTYPE
    /// </summary>
    public enum IntegratedApplicationsTypeEnum
    {
        SOTIIDP = 1,
        MOBICONTROL = 2,
        SOTICONNECT = 3,
        SOTIINSIGHT = 4,
        SALESFORCE = 5,
        CMS = 6,
        SOTISNAP = 7,
        VALRANIX = 8,
        RESOURCESHARE = 9,
        SOTICENTRAL = 10,
        BROKER = 11,
        THIRDPARTY = 12,
        RTLS = 13,
        SOTIXSIGHT = 14,
        MCMANAGEDSNAP = 15,
    }
}
