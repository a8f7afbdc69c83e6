/*
 * Holds the one status value answered for a trial license creation query.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.ActivationService;

[DataContract]
public class GetAiChatTrialLicenseCreationStatusResponse
{
    [DataMember]
    public AiChatTrialLicenseCreationStatus Status
    {
        get;
        set;
    }
}
