/*
 * Contract for token authentication plus updating and deleting device compliance records through
 * request models.
 */
using Dratavo.Identity.Resources.Model.Comm;

public interface IConditionalAccessService
{
    string Authenticate(string token);
    DeviceComplianceStatusResponse UpdateDeviceComplianceStatus(DeviceComplianceStatusInfo deviceComplianceStatus);
    bool DeleteDeviceComplianceMapping(DeviceDeleteRequest deviceDeleteRequest);
}
