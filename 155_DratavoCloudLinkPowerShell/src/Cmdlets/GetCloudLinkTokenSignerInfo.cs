/*
 * Reports the token signing certificate found in the application configuration. If one is found,
 * it writes a hashtable of its issuer, serial number, effective date and expiration date. If none
 * is found, it writes a not-set message. Either way the command returns success, so callers must
 * tell the two cases apart by the type of the output object.
 */
using System.Collections;
using System.Management.Automation;
using Dratavo.CloudLink.Administration;
using Dratavo.CloudLink.Common;
using Dratavo.CloudLink.Common.Config;

namespace Dratavo.CloudLink.PowerShell.Cmdlets
{
    [Cmdlet(VerbsCommon.Get, "CloudLinkTokenSignerInfo", SupportsShouldProcess = true)]
    [OutputType(typeof(string))]
    public sealed class GetCloudLinkTokenSignerInfo : BaseCmdlet
    {
        internal const string IssuerName = "Issuer Name";
        internal const string SerialNumber = "Serial Number";
        internal const string ValidAfter = "Valid After";
        internal const string Expires = "Expires";

        protected override ExecutionResult Execute()
        {
            var certificate = Context.GetAppConfig().FindSigningCertificate();

            if (certificate == null)
            {
                WriteObject(CommonResources.CertificateNotSet);
            }
            else
            {
                // Each value is a display string taken from the certificate, so callers get text
                // rather than date or number objects.
                WriteObject(new Hashtable
                {
                    [IssuerName] = certificate.IssuerName.Name,
                    [SerialNumber] = certificate.GetSerialNumberString(),
                    [ValidAfter] = certificate.GetEffectiveDateString(),
                    [Expires] = certificate.GetExpirationDateString()
                });
            }

            return ExecutionResult.Succeeded();
        }
    }
}
