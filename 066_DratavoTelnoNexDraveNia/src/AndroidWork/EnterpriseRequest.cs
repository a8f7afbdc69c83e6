/*
 * Base class for enterprise-scoped requests; it supplies the EnterpriseId that each derived
 * request here serializes along with its own members.
 */
using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia.AndroidWork.DevicePolicy;
using Dratavo.TelnoNex.DraveNia.AndroidWork.NotificationSet;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    /// <summary>
    /// KnownType entries let DataContractSerializer accept the listed types wherever an
    /// EnterpriseRequest is declared. A subclass not in this list fails to deserialize through a
    /// member typed as the base unless it is made known to the serializer some other way.
    /// </summary>
    [KnownType(typeof(GetProductsRequest))]
    [KnownType(typeof(ApplicationUninstallationRequest))]
    [KnownType(typeof(ApplicationInstallationRequest))]
    [KnownType(typeof(RemoveUserAsCollectionViewerRequest))]
    [KnownType(typeof(AddUserAsCollectionViewerRequest))]
    [KnownType(typeof(GetUserByEmailRequest))]
    [KnownType(typeof(DeleteProductCollectionRequest))]
    [KnownType(typeof(UpdateProductCollectionRequest))]
    [KnownType(typeof(AddProductCollectionRequest))]
    [KnownType(typeof(AcceptProductsCapabilitiesRequest))]
    [KnownType(typeof(GetProductsCapabilitiesRequest))]
    [KnownType(typeof(GetInstalledApplicationsRequest))]
    [KnownType(typeof(GetCollectionViewersRequest))]
    [KnownType(typeof(GetProductCollectionsRequest))]
    [KnownType(typeof(GetEnterpriseByDomainRequest))]
    [KnownType(typeof(UpdateDevicePolicyRequest))]
    [KnownType(typeof(PullNotificationSetRequest))]
    [KnownType(typeof(GetDeviceDetailsRequest))]
    [KnownType(typeof(AcknowledgeNotificationSetRequest))]
    [KnownType(typeof(ForceReportUploadRequest))]
    [DataContract]
    public class EnterpriseRequest
    {
        /// <summary>
        /// This is the base class's only member.
        /// </summary>
        [DataMember]
        public string EnterpriseId { get; set; }
    }
}
