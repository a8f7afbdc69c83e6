/*
 * Holds the host identifier for a key export request, serialized as "hostPublicId" and marked
 * required for data-annotation validation.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.HelpDesk.Framework.Client.Models
{
    [DataContract]
    public class KeyExportModel
    {
        public KeyExportModel(Guid hostPublicId)
        {
            HostPublicId = hostPublicId;
        }

        /// <summary>
        /// The constructor sets this value, but the public setter still allows it to change
        /// afterward.
        /// </summary>
        [DataMember(Name = "hostPublicId")]
        [Required]
        public Guid HostPublicId { get; set; }
    }
}
