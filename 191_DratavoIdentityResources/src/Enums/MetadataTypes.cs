/*
 * Distinguishes two metadata forms, OBJECT as 1 and URI as 2.
 */
namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// LK:ACT_META_TYPE
    /// </summary>
    public enum MetadataTypes
    {
        OBJECT = 1,
        URI = 2,
    }
}
