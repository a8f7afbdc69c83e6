using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    // Wire types of IEnterpriseService that are declared nowhere in the tree. Nothing reads their
    // members, so they carry none yet; the five requests named in EnterpriseRequest's KnownType list
    // derive from it.

    [DataContract]
    public class UpdateProductCollectionRequest : EnterpriseRequest { }

    /// <summary>
    /// Without DataMember members these contracts carry no data, and DataContractSerializer skips
    /// incoming elements it does not know.
    /// </summary>
    [DataContract]
    public class UpdateDevicePolicyRequest : EnterpriseRequest { }

    [DataContract]
    public class PullNotificationSetRequest : EnterpriseRequest { }

    [DataContract]
    public class AcknowledgeNotificationSetRequest : EnterpriseRequest { }

    [DataContract]
    public class ForceReportUploadRequest : EnterpriseRequest { }

    /// <summary>
    /// These types do not derive from EnterpriseRequest, so its KnownType list does not cover them.
    /// </summary>
    [DataContract]
    public class UserRequest { }

    [DataContract]
    public class WebTokenRequest { }

    [DataContract]
    public class UpdateEnterpriseBindingRequest { }

    [DataContract]
    public class UpdateDeviceResourceRequest { }

    [DataContract]
    public class UpdateDevicePolicyResponse { }

    [DataContract]
    public class SignupInfo { }

    [DataContract]
    public class UserToken { }

    [DataContract]
    public class UserResponse { }

    [DataContract]
    public class User { }

    [DataContract]
    public class DeviceReport { }
}

namespace Dratavo.TelnoNex.DraveNia.AndroidWork.DevicePolicy
{
    /// <summary>
    /// The type has the same name as its namespace, so code outside it must qualify the name.
    /// </summary>
    [DataContract]
    public class DevicePolicy { }
}

namespace Dratavo.TelnoNex.DraveNia.AndroidWork.NotificationSet
{
    [DataContract]
    public class NotificationSet { }
}

namespace Dratavo.TelnoNex.DraveNia.AndroidWork.ProductRestrictions
{
    [DataContract]
    public class ProductRestriction { }
}

namespace Dratavo.TelnoNex.DraveNia.AndroidWork.ManagedConfigurations
{
    /// <summary>
    /// The default contract namespace comes from the CLR namespace, so moving these types changes
    /// their wire name.
    /// </summary>
    [DataContract]
    public class UpdateProductConfigurationRequest { }

    [DataContract]
    public class UpdateProductConfigurationResponse { }

    [DataContract]
    public class ProductConfigurationRequest { }

    [DataContract]
    public class BatchProductConfigurationRequest { }

    [DataContract]
    public class ProductStatus { }
}
