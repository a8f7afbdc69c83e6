namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Error types coming from internal Android Work Services 
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// Server authentication error.
        /// </summary>
        AuthenticationError,

        /// <summary>
        /// Server internal operation error.
        /// </summary>
        OperationError
    }

    /// <summary>
    /// The license or product definition status.
    /// </summary>
    [DataContract]
    public enum AcquisitionKind
    {
        /// <summary>
        /// Bulk purchase license.
        /// </summary>
        [EnumMember]
        BulkPurchase,

        /// <summary>
        /// Free product kind.
        /// </summary>
        [EnumMember]
        Free
    }

    /// <summary>
    /// The device account states.
    /// </summary>
    [DataContract]
    public enum DeviceAccountState
    {
        /// <summary>
        /// Enabled device account state.
        /// </summary>
        [EnumMember]
        Enabled,

        /// <summary>
        /// Disabled device account state.
        /// </summary>
        [EnumMember]
        Disabled
    }

    /// <summary>
    /// The device management type.
    /// </summary>
    [DataContract]
    public enum DeviceManagementType
    {
        /// <summary>
        /// Managed device management type.
        /// </summary>
        [EnumMember]
        ManagedDevice,

        /// <summary>
        /// Managed profile device management type.
        /// </summary>
        [EnumMember]
        ManagedProfile,

        /// <summary>
        /// Container application device management type.
        /// </summary>
        [EnumMember]
        ContainerApp,

        /// <summary>
        /// Unmanaged profile device management type.
        /// </summary>
        [EnumMember]
        UnmanagedProfile
    }

    /// <summary>
    /// The distribution channel.
    /// </summary>
    [DataContract]
    public enum DistributionChannel
    {
        /// <summary>
        /// Unknown Distribution Channel
        /// </summary>
        [EnumMember]
        Unknown,

        /// <summary>
        /// Private Google hosted Distribution Channel.
        /// </summary>
        [EnumMember]
        PrivateGoogleHosted,

        /// <summary>
        /// Private self hosted Distribution Channel.
        /// </summary>
        [EnumMember]
        PrivateSelfHosted,

        /// <summary>
        /// Public Google hosted Distribution Channel.
        /// </summary>
        [EnumMember]
        PublicGoogleHosted,
    }
}
