/*
 * Data-contract states of an AI chat trial license creation task: pending or completed.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.ActivationService;

[DataContract]
public enum AiChatTrialLicenseCreationStatus
{
    /// <summary>
    /// Pending gets 0 by default enum numbering, so an unset value reads as Pending.
    /// </summary>
    [EnumMember]
    Pending,

    [EnumMember]
    Completed
}
