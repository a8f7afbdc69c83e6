using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Service.Device.RestApi.Models
{
    /// <summary>
    /// Model that is used for error details on all http requests.
    /// </summary>
    [DataContract]
    public class ErrorData
    {
        /// <summary>
        /// The description about the error.
        /// </summary>
        [DataMember(Name = "description")]
        public string Description { get; set; }
    }
    
}
