/*
 * Data-contract request for a trial license creation status, keyed by registration code,
 * installation id and task reference.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.ActivationService;

[DataContract]
public class GetAiChatTrialLicenseCreationStatusRequest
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

    /// <summary>
    /// As a non-nullable Guid, this is Guid.Empty when the caller never sets it.
    /// </summary>
    [DataMember]
    public Guid TaskReferenceId
    {
        get;
        set;
    }
}
