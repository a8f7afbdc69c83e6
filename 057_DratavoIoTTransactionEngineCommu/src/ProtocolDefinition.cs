/*
 * One protocol's definition: its domain, its own profile and the device profiles it supports, held
 * through interface types.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Parser;

namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class ProtocolDefinition
    {
        /// <summary>
        /// Used by System.Text.Json so the concrete types can be built. The device profiles are
        /// copied into a list of the interface type, and a null deviceProfiles would throw here.
        /// </summary>
        [JsonConstructor]
        public ProtocolDefinition(Domain domain, ProfileRepresentation protocolProfile, List<ProfileRepresentation> deviceProfiles)
        {
            Domain = domain;
            ProtocolProfile = protocolProfile;
            DeviceProfiles = new List<IProfileRepresentation>();
            deviceProfiles.ForEach(x => DeviceProfiles.Add(x));
        }

        /// <summary>
        /// Leaves DeviceProfiles null, unlike the JSON constructor.
        /// </summary>
        public ProtocolDefinition() { }

        public string? Id { get; set; }
        public string? Name { get; set; }
        public IDomain? Domain { get; set; }
        public IProfileRepresentation? ProtocolProfile { get; set; }
        public List<IProfileRepresentation> DeviceProfiles { get; set; }
    }
}
