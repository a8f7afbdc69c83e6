/*
 * Holds one remote control activity row: its activity id, a device id and an optional termination
 * date.
 */
namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    using System;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public class RemoteControlActivityData : IActivityTypeData
    {
        public System.Nullable<System.DateTime> TerminationDate { get; set; }

        public int ActivityId { get; set; }

        public string DeviceId { get; set; }
    }
}
