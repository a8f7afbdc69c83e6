/*
 * API client kinds; the default value 0 is System.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public enum ApiClientCategory
    {
        System = 0,
        GeneralPurpose = 1,
        TrustedApplication = 2
    }
}
