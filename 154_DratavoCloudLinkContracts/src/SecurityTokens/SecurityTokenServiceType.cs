namespace Dratavo.CloudLink.Contracts.SecurityTokens
{
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Security Token Service Type.
    /// </summary>
    [DataContract]
    public enum SecurityTokenServiceType
    {
        /// <summary>
        /// MobiControl Type.
        /// </summary>
        [EnumMember]
        MobiControl,

        /// <summary>
        /// ADFS Type.
        /// </summary>
        [EnumMember]
        Adfs
    }
}
