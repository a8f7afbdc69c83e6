namespace Dratavo.CloudLink.Abstractions.LegacyContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A class that describes a custom fault object in a service contract.
    /// </summary>
    [DataContract]
    public class CloudLinkFault
    {
        /// <summary>
        /// Gets or sets the error type.
        /// </summary>
        [DataMember]
        public string ErrorType { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the Exception ToString()
        /// </summary>
        [DataMember]
        public string ExceptionDetails { get; set; }
    }
}
