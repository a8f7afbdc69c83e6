/*
 * Input for submitting a support request: name, description, device id, target queue and room
 * type.
 */
using System;
using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Client.Sabha.Models;

namespace Dratavo.HelpDesk.Service.Contracts.Support
{
    [DataContract]
    public class SubmitSupportRequestModel
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        /// <summary>
        /// The Guid is not nullable, so an omitted queue arrives as Guid.Empty rather than null.
        /// </summary>
        [DataMember(Name = "queueId")]
        public Guid QueueId { get; set; }

        [DataMember(Name = "roomType")]
        public RoomTypes RoomType { get; set; }
    }
}
