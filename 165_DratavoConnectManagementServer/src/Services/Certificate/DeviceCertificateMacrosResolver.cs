/*
 * Expands macros in certificate fields for one device, using the device id fixed at construction.
 * Strings without macros come back unchanged. A result that still contains '%' throws, so a
 * certificate is never requested with an unresolved reference.
 */
using Dratavo.Connect.ManagementServer.Services.Macros;

namespace Dratavo.Connect.ManagementServer.Services.Certificate;

internal class DeviceCertificateMacrosResolver : IDeviceMacrosResolver
{
    private int deviceId;
    private readonly IMacrosService macrosService;

    public DeviceCertificateMacrosResolver(int deviceId, IMacrosService macrosService)
    {
        this.deviceId = deviceId;
        this.macrosService = macrosService;
    }

    public async Task<string> ResolveAsync(string stringWithMacros, CancellationToken cancellationToken)
    {
        // Cancellation is checked before and after the synchronous analysis, because AnalyzeString
        // takes no token.
        cancellationToken.ThrowIfCancellationRequested();
        IMacroProbe macroProbe = this.macrosService.AnalyzeString(stringWithMacros);
        cancellationToken.ThrowIfCancellationRequested();
        if (!macroProbe.HasMacros)
        {
            return stringWithMacros;
        }

        string result = await macroProbe.ResolveMacrosForDeviceAsync(this.deviceId, cancellationToken);
        // A leftover '%' is read as an unresolved macro, so literal percent signs in a template
        // also cause this error.
        if (result.IndexOf('%') >= 0)
        {
            throw new InvalidOperationException("Cannot resolve all device/user references in the subject line.");
        }

        return result;
    }
}
