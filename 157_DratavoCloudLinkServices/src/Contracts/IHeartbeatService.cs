namespace Dratavo.CloudLink.Contracts
{
    using System.ServiceModel;

    /// <summary>
    /// CloudLink heartbeat service contract: lets a caller check that the agent answers.
    /// </summary>
    [ServiceContract]
    public interface IHeartbeatService
    {
        [OperationContract]
        [FaultContract(typeof(Dratavo.CloudLink.Abstractions.LegacyContracts.CloudLinkFault))]
        void Ping();
    }
}
