/*
 * Carries optional device ids, a device type and an ObtainNewDevice flag that defaults to false.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Simulators.Common.Sato.DTO
{
    public class ObtainDeviceRequest
    {
        public List<string>? DeviceIds { get; set; }
        public string DeviceType { get; set; }
        public bool ObtainNewDevice { get; set; } = false;
    }
}
