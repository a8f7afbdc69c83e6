/*
 * Writes audit trace lines for each run of a cmdlet: one when it starts, one with the final
 * result, and one if it is stopped. BeginProcessing creates a fresh GUID and captures the caller's
 * identity. Every entry carries that GUID, the user name and the logged command line, so the lines
 * of one run can be matched to each other.
 */
using System;
using System.Security.Principal;
using Dratavo.CloudLink.Administration;
using Dratavo.CloudLink.Common;

namespace Dratavo.CloudLink.PowerShell
{
    public abstract class AuditableCmdlet : BaseCmdlet
    {
        internal const string StartingVerb = "Starting";

        private WindowsIdentity _identity;
        private string _id;

        protected override void BeginProcessing()
        {
            _id = Guid.NewGuid().ToString("D");
            // WindowsIdentity is only available on Windows, so elsewhere this stays null and Audit
            // falls back to Environment.UserName.
            _identity = OperatingSystem.IsWindows() ? WindowsIdentity.GetCurrent() : null;

            // Both fields must be set before this call because Audit reads them.
            Audit(StartingVerb);

            base.BeginProcessing();
        }

        protected override void EndProcessing(ExecutionResult executionResult)
        {
            Audit(executionResult.Result);
        }

        protected override void StopProcessing()
        {
            Audit(Result.Cancelled);
            base.StopProcessing();
        }

        private void Audit(Result result)
        {
            Audit(result.ToString());
        }

        private void Audit(string verb)
        {
            // For a run of Remove-CloudLinkClient -Name 'abc' this yields "Starting [guid] (user)
            // Remove-CloudLinkClient -Name 'abc'".
            Context.GetAuditTracer().Info($"{verb} [{_id}] ({_identity?.Name ?? Environment.UserName}) {CommandLineLogEntry}");
        }
    }
}
