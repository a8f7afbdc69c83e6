/*
 * Database entity for a stored firmware file, with its store location, size, version, a
 * soft-removal flag with date, and link collections to device types and models.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.FirmwareFiles
{
    public class FirmwareFile : IDatabaseEntity
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Token { get; set; }

        public string FileStoreLocation { get; set; }

        public string Description { get; set; } = string.Empty;

        public long Size { get; set; }

        public string Extension { get; set; } = string.Empty;

        public string Version { get; set; }

        public DateTimeOffset LastModified { get; set; }

        public DateTimeOffset? RemovalDate { get; set; }

        public bool IsRemoved { get; set; }

        /// <summary>
        /// Both navigation collections are left out of System.Text.Json output, so serialized files
        /// carry no link rows.
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<FirmwareFileToDeviceType> FirmwareFileToDeviceTypes { get; set; }

        [JsonIgnore]
        public virtual ICollection<FirmwareFileToModel> FirmwareFileToModels { get; set; }
    }
}
