
/*
 * WCF contract for device licenses: activation and deactivation take the same request type and
 * return the same response type, and a separate operation saves a child key.
 */
namespace Dratavo.TelnoNex.DraveNia.DeviceLicenseService
{
    [System.ServiceModel.ServiceContractAttribute]
    public interface IDeviceLicenseService
    {
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(ServerError))]
        DeviceLicenseServiceResponse Activate(DeviceLicenseRequest input);

        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(ServerError))]
        DeviceLicenseServiceResponse Deactivate(DeviceLicenseRequest input);

        /// <summary>
        /// Returns a ServiceError object as its result, alongside the declared ServerError fault.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(ServerError))]
        ServiceError SaveChildKey(SaveChildKeyRequest request);
    }
}
