/*
 * Names the scheduling resources with fixed numeric values, so Default is zero and is what an
 * unset value reads as.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public enum ActionSchedulingResourceIds
{
    Default = 0,
    FileStoreService = 1,
    LimitedConnectivity = 2,
    CertificateGeneration = 3
}
