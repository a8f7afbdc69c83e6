/*
 * Serializable pair of a failure reason and its detailed text.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.DeviceLicenseService
{
    #region Data Contracts

    [DataContract]
    public class ErrorData
    {
        /// <summary>
        /// Sets both values here; callers outside the class can only read them.
        /// </summary>
        public ErrorData(string reason, string detailedInformation)
        {
            Reason = reason;
            DetailedInformation = detailedInformation;
        }

        [DataMember]
        public string Reason { get; private set; }

        [DataMember]
        public string DetailedInformation { get; private set; }
    }

    #endregion Data Contracts
}
