/*
 * API client categories: system, general purpose, or trusted application.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public enum ApiClientCategory
    {
        System,
        GeneralPurpose,
        TrustedApplication
    }
}
