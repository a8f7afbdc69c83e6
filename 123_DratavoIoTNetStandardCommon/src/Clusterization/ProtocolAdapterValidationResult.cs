using Newtonsoft.Json;

namespace Dratavo.IoT.NetStandardCommon.Clusterization
{
    public class ProtocolAdapterValidationResult
    {
        /// <summary>
        /// Describes the validation result.
        /// </summary>
        public bool IsValid { get; set; }
        /// <summary>
        /// In case of validation failure this property could contain further information about the error.
        /// </summary>
        public string ErrorInfo { get; set; }

        /// <summary>
        /// Specifies the protocol to validate.
        /// </summary>
        public ComponentType ProtocolAdapterType { get; set; }

        /// <summary>
        /// Virtual so subclasses can change the output; SerializeObject on this writes the runtime
        /// type's properties, so subclass flags are included.
        /// </summary>
        public virtual string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
