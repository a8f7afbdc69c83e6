using System.Collections.Generic;

namespace Dratavo.Connect.Simulators.Common.Sato
{
    //For the Sato's device discovery process
    public class SatoDiscoverDevicesResponse
    {
        /// <summary>
        /// One GeneralInfo per discovered printer; null until set.
        /// </summary>
        public List<GeneralInfo> GeneralInfo { get; set; }
    }
}
