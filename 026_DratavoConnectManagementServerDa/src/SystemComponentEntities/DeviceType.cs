/*
 * Database entity for a device type, arranged in a hierarchy through ParentId, carrying JSON
 * profiles, remote control settings, a credential type and some runtime-only flags.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.SemanticEngine.Models.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public class DeviceType : IDatabaseEntity, INodeEntity<int>
    {
        public int Id { get; set; }
        public string InternalId { get; set; }
        public string Name { get; set; }
        public bool IsAbstract { get; set; }
        public string DeviceJsonProfile { get; set; }
        /// <summary>
        /// Null means a type with no parent in the hierarchy.
        /// </summary>
        public int? ParentId { get; set; }
        public bool Deactivated { get; set; }
        public string StoredPropertyJsonProfile { get; set; }
        public RemoteControlCapability RemoteControlCapability { get; set; }
        public string RemoteControlTemplate { get; set; }
        public bool DeactivatedByUser { get; set; }

        /// <remarks>
        /// Keep property to maintain ForeignKey constraint, but use protected to prevent accidental DB calls
        /// DeviceTypeInMemoryService must be used instead
        /// </remarks>
        [Obsolete("Keep property to maintain ForeignKey constraint. Use protected to prevent DB calls. DeviceTypeInMemoryService must be used instead")]
        public virtual DeviceType Parent { get; set; }
        public bool OemGroup { get; set; }
        public ProtocolCredentialType CredentialType { get; set; }

        /// <summary>
        /// These three NotMapped values have no column, so they are empty after a database load
        /// until code fills them.
        /// </summary>
        [NotMapped]
        public List<SupportedProtocolDataType> SupportedProtocols { get; set; }

        [NotMapped]
        public bool IsAgent { get; set; }

        [NotMapped]
        public bool IsLinkedPrinter { get; set; }

        /// <summary>
        /// Returns true unless UnlicensedDevices lists this type's InternalId as exempt, so the
        /// license decision keys on InternalId rather than on the numeric Id.
        /// </summary>
        public bool IsLicensedDeviceType()
        {
            return !UnlicensedDevices.IsDeviceTypeExemptFromLicense(InternalId);
        }
    }
}
