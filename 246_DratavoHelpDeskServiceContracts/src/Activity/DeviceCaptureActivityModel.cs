namespace Dratavo.HelpDesk.Service.Contracts.Activity
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// What was captured from a device (stored as an integer).
    /// </summary>
    [Flags]
    public enum DeviceCaptureActivityTypes
    {
    }

    /// <summary>
    /// The state of a device capture (stored as an integer).
    /// </summary>
    public enum DeviceCaptureActivityStatus
    {
    }

    /// <summary>
    /// A capture (screen shot, files, ...) taken from a device during a remote-control session.
    /// </summary>
    [DataContract]
    public class DeviceCaptureActivityModel : ActivityModel
    {
        public DeviceCaptureActivityModel()
        {
            ActivityType = "devicecapture";
        }

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }

        [DataMember(Name = "mcConnectionId")]
        public int? McConnectionId { get; set; }

        [DataMember(Name = "mcConnectionName")]
        public string McConnectionName { get; set; }

        [DataMember(Name = "captureTypes")]
        public DeviceCaptureActivityTypes CaptureTypes { get; set; }

        [DataMember(Name = "status")]
        public DeviceCaptureActivityStatus Status { get; set; }
    }
}
