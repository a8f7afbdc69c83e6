/*
 * Lists the RSA key-container choices: -1 for unknown, 0 to use the container the process defines,
 * and positive values that each name one component.
 */
namespace Dratavo.Connect.Common.Legacy.Encryption
{
    public enum RSAProcessKeyContainerName
    {
        Unknown = -1,
        UseProcessDefinedKeyContainer = 0,

        SOTICONNECT_ManagementServer = 1,
        SOTICONNECT_FileStoreService = 2,
        SOTICONNECT_LoggingService = 3,
        SOTICONNECT_ProtocolAdapter = 4,
        SOTICONNECT_Simulator = 5,
        SOTICONNECT_DTDStudio = 6
    }
}
