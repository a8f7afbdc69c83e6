/*
 * Full state of one support request: its identity, status string, creator, assignee, device,
 * queue, room and lifecycle dates.
 */
using System;
using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Client.Sabha.Models;

namespace Dratavo.HelpDesk.Service.Contracts.Support
{
    [DataContract]
    public class SupportRequestModel
    {
        [DataMember(Name = "id")]
        public Guid Id { get; set; }

        /// <summary>
        /// A plain string, and SupportRequestStatus holds the open, inprogress, cancelled and
        /// resolved values.
        /// </summary>
        [DataMember(Name = "status")]
        public string Status { get; set; }

        /// <summary>
        /// Nullable, as are AssignmentDate, CompletionDate, RoomId and CreationUserPublicId, so a
        /// request with no assignee, room or completion shows null rather than a default value.
        /// </summary>
        [DataMember(Name = "assigneePublicId")]
        public Guid? AssigneePublicId { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Not nullable, so it holds DateTime.MinValue when never set, and QueueId likewise holds
        /// Guid.Empty.
        /// </summary>
        [DataMember(Name = "creationDate")]
        public DateTime CreationDate { get; set; }

        [DataMember(Name = "creationUser")]
        public string CreationUser { get; set; }

        [DataMember(Name = "creationUserPublicId")]
        public Guid? CreationUserPublicId { get; set; }

        [DataMember(Name = "roomId")]
        public Guid? RoomId { get; set; }

        [DataMember(Name = "groupId")]
        public int GroupId { get; set; }

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "queueId")]
        public Guid QueueId { get; set; }

        [DataMember(Name = "roomType")]
        public RoomTypes RoomType { get; set; }

        [DataMember(Name = "assignmentDate")]
        public DateTime? AssignmentDate { get; set; }

        [DataMember(Name = "completionDate")]
        public DateTime? CompletionDate { get; set; }
    }
}
