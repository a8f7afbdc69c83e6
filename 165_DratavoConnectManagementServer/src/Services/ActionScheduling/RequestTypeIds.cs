/*
 * Request type identifiers, used as keys for handler registration and queue membership; the
 * sixteen values are implicitly 0 through 15 in listed order, so inserting a member renumbers the
 * later ones.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public enum RequestTypeIds
{
    TestAction,
    ActionFiringRequest,
    GlobalAction,
    GlobalActionFsRelated,
    CommunicationServiceAction,
    CommunicationServiceActionFsRelated,
    CommunicationServiceActionLimitedConnectivity,
    DbOperation,
    DbSoftMaintenance,
    DbHardMaintenance,
    SentEmail,
    SentSlackMessage,
    SentSmsMessage,
    WorkflowAction,
    CertificateGeneration,
    GoogleCloudPubSub
}
