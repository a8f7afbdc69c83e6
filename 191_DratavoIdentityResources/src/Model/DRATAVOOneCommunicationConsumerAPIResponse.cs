using Newtonsoft.Json;
using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// These fields match the application fields of IntegratedProviderConfiguration.
    /// </summary>
    public class DRATAVOOneCommunicationConsumerAPIResponse
    {
        /// <summary>
        /// When EntityId is null, it is left out of the serialized JSON.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string EntityId { get; set; }

        /// <summary>
        /// Instantiates a new instance of <see cref="DRATAVOOneCommunicationConsumerAPIResponse"/> Class.
        /// </summary>
        public DRATAVOOneCommunicationConsumerAPIResponse()
        {

        }
        /// <summary>
        /// Type of the application
        /// </summary>
        public IntegratedApplicationsTypeEnum ApplicationType { get; set; }
        /// <summary>
        /// Application's Reference Id
        /// </summary>
        public string ApplicationReferenceId { get; set; }
        /// <summary>
        /// Application's Name
        /// </summary>
        public string ApplicationName { get; set; }
    }
}
