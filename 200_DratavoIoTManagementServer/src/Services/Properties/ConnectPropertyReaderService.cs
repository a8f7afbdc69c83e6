/*
 * Supplies a fixed set of "Connect#"-prefixed properties describing a device's management record,
 * in profile form and in state form. The constructor builds the profile list once.
 * GetConnectStateProperty walks that list and asks GetStateValueFromPropertyId for each id's value
 * from the Device, and GetConnectPropertyFullState flattens those into a StateLite map from id to
 * value. Only the DeviceFlag property is registered, so although the switch handles five ids, only
 * device status reaches the state output.
 */
using System.Collections.Generic;
using DratavoProperties = System.Collections.Generic.IList<Dratavo.IoT.ProtocolDefinitions.Models.Profile.ProfileProperty>;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.DeviceGroups;
using Dratavo.IoT.ManagementServer.Services.Properties;
using Dratavo.IoT.ManagementServer.Services.SemanticEngine;
using Dratavo.IoT.ProtocolDefinitions.Loader.State;
using Dratavo.IoT.ProtocolDefinitions.Models.Data;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Models.State;
using Dratavo.IoT.Common.DataTypes;

namespace Dratavo.IoT.ManagementServer.Services.Properties
{
    public class ConnectPropertyReaderService : IConnectPropertyReaderService
    {
        public IGroupTreeTraversalService GroupTreeTraversalService { get; }
        public ISemanticEngineService SemanticEngineService { get; }
        /// <summary>
        /// Filled once in the constructor; GetConnectProfilePropertyList hands out this same list
        /// instance.
        /// </summary>
        private readonly IList<ProfileProperty> profilePropertyList = new List<ProfileProperty>();
        public const string ConnectPropertyPrefix = "Connect";
        /// <summary>
        /// Each id is the prefix plus a suffix; for example, DeviceStatusId is
        /// "Connect#DeviceFlag". These constants are the case labels in
        /// GetStateValueFromPropertyId, so they must stay distinct.
        /// </summary>
        public const string LastUpdateId = PropertyIdPrefix + "LastUpdate";
        public const string ApprovalDateId = PropertyIdPrefix + "ApprovalDate";
        public const string DeviceStatusId = PropertyIdPrefix + "DeviceFlag";
        public const string ProtocolGatewayId = PropertyIdPrefix + "ProtocolGateway";
        public const string ProtocolInstanceId = PropertyIdPrefix + "ProtocolInstance";
        private const string PropertyIdPrefix = ConnectPropertyPrefix + "#";

        public ConnectPropertyReaderService(IGroupTreeTraversalService groupTreeTraversalService, ISemanticEngineService semanticEngineService)
        {
            // Does not depend on the injected services, so it can run before they are assigned.
            CreateProfileProperties();
            GroupTreeTraversalService = groupTreeTraversalService;
            SemanticEngineService = semanticEngineService;
        }

        public DratavoProperties GetConnectProfilePropertyList()
        {
            return profilePropertyList;
        }

        /// <summary>
        /// Produces one StateProperty per registered profile property, in list order, using the
        /// property's id as the state id.
        /// </summary>
        public IList<StateProperty> GetConnectStateProperty(Device device)
        {
            var stateProperties = new List<StateProperty>();

            foreach (var profileProperty in profilePropertyList)
            {
                var propertyValue = GetStateValueFromPropertyId(profileProperty.Id, device);
                stateProperties.Add(
                    new StatePropertyFactory().Create(
                        profileProperty.Id,
                        profileProperty,
                        propertyValue));
            }

            return stateProperties;
        }
        
        /// <summary>
        /// Keys of the result are property ids and values are the strings from
        /// GetStateValueFromPropertyId.
        /// </summary>
        public StateLite GetConnectPropertyFullState(Device device)
        {
            var stateLiteProperties = new StateLite();

            foreach (var profileProperty in GetConnectStateProperty(device))
            {
                stateLiteProperties.Properties.Add(profileProperty.Id, profileProperty.Value);
            }

            return stateLiteProperties;
        }

        /// <summary>
        /// Unknown ids return an empty string. A missing LastUpdate or ApprovalDate yields null,
        /// because ?. short-circuits before the format call.
        /// </summary>
        public string GetStateValueFromPropertyId(string propertyId, Device device)
        {
            var propertyValue = string.Empty;

                switch (propertyId)
                {
                    case LastUpdateId:
                        // The trailing Z is literal text in this custom format; the format itself
                        // does no time-zone conversion.
                        propertyValue = device.LastUpdate?.DateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                        break;

                    case ApprovalDateId:
                        propertyValue = device.ApprovalDate?.DateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                        break;

                    case DeviceStatusId:
                        propertyValue = device.Status.ToString();
                        break;

                    case ProtocolGatewayId:
                        // Unlike the date cases, these are read without ?., so the device needs a
                        // non-null adapter and instance.
                        propertyValue = device.ProtocolAdapter.Name;
                        break;

                    case ProtocolInstanceId:
                        propertyValue = device.ProtocolInstance.Name;
                        break;

                    default:
                        break;
                }

            return propertyValue;
        }

        /// <summary>
        /// Registers just the DeviceFlag property; a new id needs both an entry here and a case in
        /// the switch to produce a value.
        /// </summary>
        private void CreateProfileProperties()
        {
            profilePropertyList.Add(CreateDeviceFlagProfileProperty(
                    id: DeviceStatusId,
                    name: "Device Flag"));
        }

        /// <summary>
        /// An empty name falls back to the id for both Name and LongName; the type defaults to
        /// Enum.
        /// </summary>
        private ProfileProperty CreateProfileProperty(string id,
            BasicType type = BasicType.Enum,
            string name = "")
        {
            var profileProperty = new ProfileProperty()
            {
                Id = id,
                Name = name == string.Empty ? id : name,
                Type = new ResourceType { Type = type },
                LongName = name == string.Empty ? id : name,
                IsInherited = false,
                HasConversion = false
            };

            return profileProperty;
        }

        private ProfileProperty CreateDeviceFlagProfileProperty(string id, string name)
        {
            // Values = { ... } is a collection initializer that adds to the collection Enum
            // already holds, in the order Green, Yellow, Red.
            var profileProperty = new ProfileProperty()
            {
                Id = id,
                Name = name == string.Empty ? id : name,
                Type = new ResourceType
                {
                    EnumValues = new Enum
                    {
                        Values = { "Green", "Yellow", "Red" }
                    },
                    Type = BasicType.Enum
                },
                LongName = name == string.Empty ? id : name,
                IsInherited = false,
                HasConversion = false
            };
            return profileProperty;
        }
    }
}
