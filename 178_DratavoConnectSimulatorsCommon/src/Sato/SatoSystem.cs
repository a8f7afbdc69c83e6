/*
 * System section of the printer info, with firmware details and the list of installed application
 * package names.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato

{
    public class SatoSystem
    {
        /// <summary>
        /// Created non-null, so Firmware.Printmodule is available on a new instance.
        /// </summary>
        [JsonPropertyName("firmware")]
        public Firmware Firmware { get; set; } = new Firmware();

        /// <summary>
        /// A fresh list is built per instance, so changes to one device's applications do not
        /// affect another.
        /// </summary>
        [JsonPropertyName("applications")]
        public List<string> Applications { get; set; } = new List<string>() { "AEP-1.12.0-r1", "AS-1.1.1-r1", "FastSupplicant-2.3.1-r1", "FONT-1.3.1-r1", "gui-3.16.0-r1", "INTERFACE-1.1.3-r1", "patch_u485-1.0.0-r1", "restapi-1.0.2-r4", "SBPL-2.1.0-r2", "score-3.102.0-r1", "SCPL-1.0.0-r3", "SDPL-1.7.1-r1", "SEPL-1.3.1-r1", "SIPL-1.8.9-r1", "SOS-a8380ef2db82660be02bd8ab4917f2aa288db1c8", "SPOS-1.0.0-r1", "STCL-1.0.3-r2", "SZPL-1.4.1-r1" };
    }
}
