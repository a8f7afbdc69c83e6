using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.CustomerStatisticsService
{
    /// <summary>
    /// Statistics payload sent to the cloud statistics service. Members without an Order come
    /// first. Ordered members follow in ascending Order, so an older reader that stops at the
    /// members it knows still reads the earlier tables.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class CustomerStatistics
    {
        /// <summary>
        /// Values are typed as object. A runtime type the serializer has not been told about will
        /// make serialization fail.
        /// </summary>
        [DataMember]
        public Dictionary<string, object> InstanceData { get; set; }

        [DataMember]
        public DataTable DeviceData { get; set; }

        [DataMember]
        public DataTable RuleData { get; set; }

        [DataMember]
        public DataTable ConfigurationData { get; set; }

        [DataMember]
        public DataTable DevicesPerUserData { get; set; }
        
        /// <summary>
        /// New data types. New data can appear from a server because server continuously
        /// updates to a new versions. Therefore order values for each new item must be
        /// a larget than previous one. 
        /// Current statistics serialization mechanisim is compatible with old version. Newer
        /// versions will omit all new members (with order > 0) and the service will collect statistics
        /// as it was at the moment when the server was deployed.
        /// </summary>
        [DataMember(Order = 1)]
        public DataTable ProfileData { get; set; }

        [DataMember(Order = 2)]
        public DataTable PayloadData { get; set; }

        [DataMember(Order = 3)]
        public DataTable OperationData { get; set; }

        /// <summary>
        /// Order 4 is shared with ProfilePackageData. Members with the same Order are serialized
        /// alphabetically by name, so the two can be reordered without changing their Order values.
        /// </summary>
        [DataMember(Order = 4)]
        public DataTable PackageData { get; set; }
        [DataMember(Order = 4)]
        public DataTable ProfilePackageData { get; set; }

        /// <summary>
        /// Three members share Order 5. Within that group they are sorted alphabetically, which
        /// puts IdentityProviderData, SearchSyncData and UserPrincipalData on the wire in that
        /// order.
        /// </summary>
        [DataMember(Order = 5)]
        public DataTable UserPrincipalData { get; set; }

        [DataMember(Order = 5)]
        public DataTable SearchSyncData { get; set; }

        [DataMember(Order = 5)]
        public DataTable IdentityProviderData { get; set; }

        [DataMember(Order = 6)]
        public DataTable XtHubDeviceData { get; set; }

        [DataMember(Order = 7)]
        public DataTable SearchCountData { get; set; }

        [DataMember(Order = 8)]
        public DataTable SearchDevicePropertyData { get; set; }

        [DataMember(Order = 9)]
        public DataTable SignalData { get; set; }

        [DataMember(Order = 10)]
        public DataTable SharedIpadUsageData { get; set; }

        [DataMember(Order = 11)]
        public DataTable BulkActionLimitData { get; set; }

        [DataMember(Order = 12)]
        public DataTable PrincipalTypeWithLimitData { get; set; }

        [DataMember(Order = 13)]
        public DataTable LegacyAlertRuleData { get; set; }

        [DataMember(Order = 14)]
        public DataTable CustomDataTypeUsageData { get; set; }

        [DataMember(Order = 15)]
        public DataTable ReportUsageData { get; set; }

        [DataMember(Order = 16)]
        public DataTable RemoteControlUsageData { get; set; }

        [DataMember(Order = 17)]
        public DataTable AssignmentFiltersAssociatedEntitiesData { get; set; }

        [DataMember(Order = 18)]
        public DataTable SkinUsageData { get; set; }

        /// <summary>
        /// This member is a typed sequence instead of a DataTable. Only a few types can stand
        /// behind the IEnumerable: an array, a List or a type the serializer already knows.
        /// </summary>
        [DataMember(Order = 19)]
        public IEnumerable<SystemCertificateExpiryData> SystemCertificateData { get; set; }

        /// <summary>
        /// This is the highest Order so far. The next new member should use Order 21 or above.
        /// </summary>
        [DataMember(Order = 20)]
        public IEnumerable<UpdateScheduleData> UpdateScheduleData { get; set; }
    }
}
