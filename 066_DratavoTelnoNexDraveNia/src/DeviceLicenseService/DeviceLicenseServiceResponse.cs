/*
 * Fixes the generic response wrapper to carry a DeviceLicenseResult.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.DeviceLicenseService
{
    [DataContract]
    public class DeviceLicenseServiceResponse : BaseServiceResponse<DeviceLicenseResult>
    { }
}
