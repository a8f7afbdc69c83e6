/*
 * Makes every write command pass ShouldProcess on the configuration file path, so -WhatIf and
 * -Confirm apply. A declined check returns a cancelled result; otherwise ExecuteWrite runs.
 */
using Dratavo.CloudLink.Administration;
using Dratavo.CloudLink.Common;

namespace Dratavo.CloudLink.PowerShell
{
    public abstract class ModifyingCmdlet : AuditableCmdlet
    {
        protected override ExecutionResult Execute()
        {
            if (!ShouldProcess(Context.GetCloudLinkConfigFilePath()))
            {
                return this.DefaultCancelledResult();
            }

            return ExecuteWrite();
        }

        protected abstract ExecutionResult ExecuteWrite();
    }
}
