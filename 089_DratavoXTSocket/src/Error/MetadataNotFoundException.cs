using Dratavo.XTSocket.Common.Error;

namespace Dratavo.XTSocket.Error
{
    /// <summary>
    /// Thrown when Socket Details for IAM Service fails .
    /// </summary>
    public class MetadataNotFoundException : XTSException
    {
        /// <summary>
        /// Always carries XTS_IAM_METADATA and a fixed message.
        /// </summary>
        public MetadataNotFoundException() : base("Socket Details have not been added.", XTSStatus.XTS_IAM_METADATA)
        {
            
        }
    }
}
