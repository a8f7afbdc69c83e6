/*
 * Defines the request type identifiers and the minimal contract of a request the action queue can
 * process: each request reports one of these identifiers.
 */
namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    public enum RequestTypeIds
    {
        TestAction, // used for testing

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
        
        CertificateGeneration
    }

    /// <summary>
    /// Action request that can be processed by queue
    /// </summary>
    public interface IActionRequest
    {
        /// <summary>
        /// Handlers are registered by this value through IActionScheduler.RegisterHandler, and
        /// IContainersQueue groups the requests it serves by it.
        /// </summary>
        RequestTypeIds RequestTypeId { get; }
    }
}
