/*
 * Data-contract request to claim an AI chat trial license, naming the caller by registration code
 * and installation id, either of which may be null.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.ActivationService;

[DataContract]
public class ClaimAiChatTrialLicenseRequest
{
    [DataMember]
    public string? RegistrationCode
    {
        get;
        set;
    }

    [DataMember]
    public string? InstallationId
    {
        get;
        set;
    }
}
