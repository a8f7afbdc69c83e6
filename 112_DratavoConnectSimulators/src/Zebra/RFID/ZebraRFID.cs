using System;
using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Mqtt.RFID.Model;
using Dratavo.Connect.Simulators.Zebra.RFID.Model;

namespace Dratavo.Connect.Simulators.Zebra.RFID
{
    /// <summary>
    /// Zebra RFID reader speaking IoT Connector API V1.1; saved under its device id and NAME.
    /// </summary>
    public class ZebraRFID : RFIDDevice
    {
        [JsonIgnore]
        public const string NAME = "MqttRFIDSimulator";

        public ZebraRFID() : this(Guid.NewGuid().ToString()) { }

        [JsonConstructor]
        public ZebraRFID(string deviceId)
        {
            DeviceId = deviceId;
            persister = new SimulatorPersister(deviceId, NAME);
        }

        public override State GenerateState() => new StateRFIDV1();
    }

    /// <summary>
    /// Zebra RFID reader of API V2, which keeps several Wi-Fi profiles.
    /// </summary>
    public class ZebraRFIDV2 : RFIDDevice
    {
        [JsonIgnore]
        public const string NAME = "MqttRFIDV2Simulator";

        public ZebraRFIDV2() : this(Guid.NewGuid().ToString()) { }

        [JsonConstructor]
        public ZebraRFIDV2(string deviceId)
        {
            DeviceId = deviceId;
            persister = new SimulatorPersister(deviceId, NAME);
        }

        public override State GenerateState() => new StateRFIDV2 { ReaderVersion = new ReaderVersion { DetailedVersions = new DetailedVersions { IotcVersion = "V2.0" } } };
    }
}
