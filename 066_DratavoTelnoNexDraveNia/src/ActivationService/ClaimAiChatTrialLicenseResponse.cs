/*
 * Returns a Guid task reference for a trial claim; the status request carries a Guid field with
 * the same name.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.ActivationService;

[DataContract]
public class ClaimAiChatTrialLicenseResponse
{
    [DataMember]
    public Guid TaskReferenceId
    {
        get;
        set;
    }
}
