namespace Dratavo.HelpDesk.Service.Contracts.Activity
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A remote-control session with a device, recorded in an activity stream.
    /// </summary>
    [DataContract]
    public class RemoteControlActivityModel : ActivityModel
    {
        public RemoteControlActivityModel()
        {
            ActivityType = "remotecontrol";
        }

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "terminationDate")]
        public DateTime? TerminationDate { get; set; }
    }
}
