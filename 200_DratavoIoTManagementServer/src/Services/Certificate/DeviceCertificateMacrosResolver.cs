/*
 * Resolves macro placeholders in a string, such as a certificate subject line, for the single
 * device whose id is fixed at construction. Analysis and substitution are delegated to the macros
 * service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.Services.Macros;

namespace Dratavo.IoT.ManagementServer.Services.Certificate
{
    internal class DeviceCertificateMacrosResolver : IDeviceMacrosResolver
    {
        private readonly IMacrosService macrosService;
        private int deviceId;

        public DeviceCertificateMacrosResolver(int deviceId, IMacrosService macrosService)
        {
            this.deviceId = deviceId;
            this.macrosService = macrosService;
        }

        public async Task<string> ResolveAsync(string stringWithMacros, CancellationToken cancellationToken)
        {
            // Cancellation is checked before and after AnalyzeString because that call takes no
            // token.
            cancellationToken.ThrowIfCancellationRequested();

            var macroProbe = macrosService.AnalyzeString(stringWithMacros);
            cancellationToken.ThrowIfCancellationRequested();

            // Strings without macros come back unchanged and skip the per-device resolution.
            if (!macroProbe.HasMacros)
            {
                return stringWithMacros;
            }

            var resolvedSubjectLine = await macroProbe.ResolveMacrosForDeviceAsync(deviceId, cancellationToken);
            // Any '%' left after resolution counts as an unresolved reference and fails the call,
            // so a literal percent sign in the result also throws.
            if (resolvedSubjectLine.IndexOf('%') >= 0)
            {
                throw new InvalidOperationException("Cannot resolve all device/user references in the subject line.");
            }

            return resolvedSubjectLine;
        }
    }
}
