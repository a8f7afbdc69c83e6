using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.DataStructures.Configurations
{
    /// <summary>
    /// Saved action settings shared by a set of device types.
    /// </summary>
    public class ActionConfiguration : IDatabaseEntity
    {
        public int Id { get; set; }

        /// <summary>
        /// A collection of device types associated with the action configuration.
        /// </summary>
        [JsonIgnore]
        public virtual List<ActionConfigurationDeviceType> ActionConfigurationDeviceTypes { get; set; }
                    = new List<ActionConfigurationDeviceType>();

        public string Name { get; set; }
        public string Description { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public DateTimeOffset LastModifiedDate { get; set; }
        /// <summary>
        /// Inputs are stored as one string.
        /// </summary>
        public string ActionConfigurationInputs { get; set; }
        public int CreatedBy { get; set; }
        public int LastModifiedBy { get; set; }
        public int NumberOfActions { get; set; }

        [JsonIgnore]
        public virtual SecurityUser CreatedByUser { get; set; }

        [JsonIgnore]
        public virtual SecurityUser LastModifiedByUser { get; set; }


        /// <summary>
        /// Creates a new instance of the <see cref="ActionConfiguration"/> object as a copy of this instance.
        /// </summary>
        public ActionConfiguration Clone()
        {
            // Use MemberwiseClone to create a clone of this object.
            var clone = (ActionConfiguration)MemberwiseClone();
            return clone;
        }
    }
}
