using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.CustomerStatisticsService
{
    /// <summary>
    /// Sent by the cloud to tell the server which statistics to gather and when to ask again. Each
    /// Send flag pairs with the data member of the same Order in CustomerStatistics.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class StatisticsCollectionConfiguration
    {
        [DataMember]
        public bool SendDeviceData { get; set; }

        [DataMember]
        public bool SendRuleData { get; set; }

        [DataMember]
        public bool SendConfigurationData { get; set; }

        /// <summary>
        /// This is a non-nullable DateTime. When the member is absent, it deserializes as
        /// DateTime.MinValue.
        /// </summary>
        [DataMember(Order = 1)]
        public DateTime NextRequestTime { get; set; }

        /// <summary>
        /// New data types. New data can appear from a server because server continuously
        /// updates to a new versions. Therefore order values for each new item must be
        /// a larget than previous one. 
        /// Current statistics serialization mechanisim is compatible with old version. Newer
        /// versions will omit all new members (with order > 0) and the service will collect statistics
        /// as it was at the moment when the server was deployed.
        /// </summary>
        [DataMember(Order = 2)]
        public bool SendProfileData { get; set; }

        [DataMember(Order = 3)]
        public bool SendOperationData { get; set; }

        [DataMember(Order = 4)]
        public bool SendPackageData { get; set; }

        /// <summary>
        /// Order 5 members are serialized alphabetically within the group, not in the order they
        /// are declared.
        /// </summary>
        [DataMember(Order = 5)]
        public bool SendUserPrincipalData { get; set; }

        [DataMember(Order = 5)]
        public bool SendSearchSyncData { get; set; }


        /// <summary>
        /// A null value means no start date was supplied.
        /// </summary>
        [DataMember(Order = 5)]
        public DateTime? SearchSyncStartDate { get; set; }

        [DataMember(Order = 5)]
        public bool SendIdentityProviderData { get; set; }

        [DataMember(Order = 6)]
        public bool SendXtHubDeviceData { get; set; }

        [DataMember(Order = 7)]
        public bool SendSearchCountData { get; set; }

        [DataMember(Order = 8)]
        public bool SendSearchDevicePropertyData { get; set; }

        [DataMember(Order = 9)]
        public bool SendSignalData { get; set; }

        [DataMember(Order = 10)]
        public bool SendSharedIpadUsageData { get; set; }

        [DataMember(Order = 11)]
        public bool SendBulkActionLimitData { get; set; }

        [DataMember(Order = 12)]
        public bool SendPrincipalTypeWithLimitData { get; set; }

        [DataMember(Order = 13)]
        public bool SendLegacyAlertRuleData { get; set; }

        [DataMember(Order = 14)]
        public bool SendCustomDataTypeUsageData { get; set; }

        [DataMember(Order = 15)]
        public bool SendReportUsageData { get; set; }

        [DataMember(Order = 16)]
        public bool SendRemoteControlUsageData { get; set; }

        [DataMember(Order = 17)]
        public bool SendAssignmentFiltersAssociatedEntitiesData { get; set; }

        [DataMember(Order = 18)]
        public bool SendSkinUsageData { get; set; }

        /// <summary>
        /// This flag pairs with SystemCertificateData, even though the names differ.
        /// </summary>
        [DataMember(Order = 19)]
        public bool SendCertificateData { get; set; }

        [DataMember(Order = 20)]
        public bool SendUpdateScheduleData { get; set; }
    }
}
