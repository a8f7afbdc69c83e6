/*
 * Describes the JSON shape of a Bluetooth certificate list, in which every certificate field has a
 * default, so a new item serializes fully without being filled in.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.BluetoothDevice
{
    public class BluetoothCertificateList
    {
        /// <summary>
        /// Serialized key casing differs across properties, for example "Name" and "ValidityFrom"
        /// against "store"; keep each key as written.
        /// </summary>
        [JsonPropertyName("certificates")]
        public List<CertificateItem> certificates { get; set; } = [];
    }

    public class CertificateItem
    {
        [JsonPropertyName("Name")]
        public string name { get; set; } = "root";

        [JsonPropertyName("store")]
        public string Store { get; set; } = "Dratavo";

        /// <summary>
        /// Each new item gets a fresh random GUID, so default items carry distinct serial numbers.
        /// </summary>
        [JsonPropertyName("serialNumber")]
        public string SerialNumber { get; set; } = Guid.NewGuid().ToString();

        [JsonPropertyName("subject")]
        public string Subject { get; set; } = "CN=DRATAVO";

        /// <summary>
        /// Both validity dates default to local time at construction, so a default item's range
        /// spans almost no time.
        /// </summary>
        [JsonPropertyName("ValidityFrom")]
        public DateTime ValidityFrom { get; set; } = DateTime.Now;

        [JsonPropertyName("validityTo")]
        public DateTime ValidityTo { get; set; } = DateTime.Now;
    }
}
