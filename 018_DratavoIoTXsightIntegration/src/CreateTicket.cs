using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

#region Example payload in JSON

// POST /api/v8/kiosk/tickets
// https://hostname:port/restapi/api/v8/kiosk/tickets

// {
//     "reporterPublicId": "06681df1-18c4-4047-9d52-0a046439b38e",
//     "title": "Samples|Android Phone - CUSTOM MESSAGE",
//     "status": "Open",
//     "priority": "2High",
//     "assigneePublicId": "06681df1-18c4-4047-9d52-0a046439b38e",
//     "description": "[b]Profile:[/b] < font color='FF0000' ><b>Android Phone</b></ font > <br />[b]Password:[/b] <password>< br />[b]Notification:[/b] Please review the attached HOCs and make a decision regarding the pass / fail of this device's certification status<br /><br />",
//     "reportedMethod": "Kiosk Mode",
//     "groupId": 20,
//     "associatedDeviceIds": ["TestDevice1", "TestDevice2" ]
//     }
#endregion Example payload in JSON

namespace Dratavo.IoT.XsightIntegration {

    /// <summary>
    /// Request body for creating a ticket. Lengths and names follow the example payload above; the
    /// nullable members are left out of the JSON when unset only if the serializer options ignore
    /// nulls.
    /// </summary>
    class CreateTicket
    {
        [DataMember(Name = "reporterPublicId")]
        public Guid? ReporterPublicId { get; set; }

        /// <summary>
        /// Length limits are DataAnnotations metadata and are only enforced where something runs
        /// validation on this object.
        /// </summary>
        [StringLength(100)]
        [DataMember(Name = "title")]
        public string? Title { get; set; }

        [StringLength(20)]
        [DataMember(Name = "status")]
        public string? Status { get; set; }

        [StringLength(20)]
        [DataMember(Name = "priority")]
        public string? Priority { get; set; }

        [DataMember(Name = "assigneePublicId")]
        public Guid? AssigneePublicId { get; set; }

        [StringLength(4000)]        
        [DataMember(Name = "description")]
        public string? Description { get; set; }

        [DataMember(Name = "reportedMethod")]
        [StringLength(20)]
        public string? ReportedMethod { get; set; }

        /// <summary>
        /// Stays null unless set, because CreateTicket in the client never assigns it.
        /// </summary>
        [DataMember(Name = "activityId")]
        public int? ActivityId { get; set; }

        /// <summary>
        /// Filled from the configured default group, not per call.
        /// </summary>
        [DataMember(Name = "groupId")]
        public int? GroupId { get; set; }

        /// <summary>
        /// Every selected device id is linked to the one ticket. An empty sequence creates a ticket
        /// with no devices.
        /// </summary>
        [DataMember(Name = "associatedDeviceIds")]
        public IEnumerable<string>? AssociatedDeviceIds { get; set; }
    }
}
