using System;
using Dratavo.Connect.Simulators.Common.Sato;

namespace Dratavo.Connect.Simulators.GenericThermal.Helpers
{
    public class SatoDeviceUpdatedEventArgs : EventArgs
    {
        public string DeviceId { get; set; }
        public SatoDevice UpdatedSatoDevice { get; set; }
    }
}
