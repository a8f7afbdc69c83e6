/*
 * Parses one template string into a MacroTemplateString at construction and then resolves it per
 * device. The batch method reuses one MacroResolvingContext for every device, swapping its Device
 * before each resolution, and hands each result to a callback. If one device fails, the failure is
 * logged and counted and the loop moves on. Cancellation, or a failure outside the per-device
 * block, ends the batch; it is also logged and counted but not rethrown. The single-device method
 * fetches the device from the device cache and runs the batch method on it. It returns the
 * unchanged template when nothing was produced or any step failed. Telemetry calls are skipped
 * when the hub is null.
 */
using Serilog;

using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Macros.MacroTypes;

namespace Dratavo.Connect.ManagementServer.Services.Macros
{
    internal class MacroProbe : IMacroProbe
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private MacrosCounterTeleHub? teleHub;
        private AllMacrosCollection allMacros;
        private MacroResolvingEnvironment macroResolvingEnvironment;
        private MacroTemplateString? macroTemplate;
        private string stringWithMacros;

        public bool HasDeviceRelatedMacros => macroTemplate?.HasMacros ?? false;

        public bool HasMacros => macroTemplate?.HasMacros ?? false;

        public IReadOnlyList<IStringPart> StringParts => macroTemplate.StringParts;

        public string StringWithMacros => stringWithMacros;

        public MacroProbe(string stringWithMacros, MacrosCounterTeleHub? teleHub, AllMacrosCollection allMacros, MacroResolvingEnvironment macroResolvingEnvironment)
        {
            this.stringWithMacros = stringWithMacros;
            this.teleHub = teleHub;
            this.allMacros = allMacros;
            this.macroResolvingEnvironment = macroResolvingEnvironment;

            macroTemplate = new MacroTemplateString(stringWithMacros, this.allMacros, MacrosConstants.MacroTemplateMarkerString);
        }
        public Task ResolveMacrosForDevicesAsync(IEnumerable<IDevice> devices, Action<IDevice, string> perDeviceCallback)
        {
            return ResolveMacrosForDevicesAsync(devices, perDeviceCallback, CancellationToken.None);
        }

        public async Task ResolveMacrosForDevicesAsync(IEnumerable<IDevice> devices, Action<IDevice, string> perDeviceCallback, CancellationToken cancellationToken)
        {
            try
            {
                if (perDeviceCallback == null)
                {
                    return;
                }

                // One resolving event per batch, not per device. The stopwatch is disposed when
                // the method exits, so it spans the whole batch.
                using var telemetryStopWatch = teleHub?.StartMacroResolving();
                // A single context serves all devices. Its Device is overwritten each iteration,
                // so a resolution must finish with it before the next device starts.
                var macroResolvingContext = new MacroResolvingContext(macroResolvingEnvironment);

                foreach (var device in devices)
                {
                    // Outside the per-device try, so a cancellation here goes to the outer catch
                    // and ends the whole batch.
                    cancellationToken.ThrowIfCancellationRequested();

                    try
                    {
                        macroResolvingContext.Device = device;
                        // Without macros the raw template is passed to each callback unchanged,
                        // and the resolver is never called.
                        var resolveMacrosResult = HasMacros ? await macroTemplate.ResolveMacrosAsync(macroResolvingContext, cancellationToken) : stringWithMacros;

                        perDeviceCallback(device, resolveMacrosResult);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Failed to process macro {Empty} for device id {DeviceId}", stringWithMacros ?? "", device.Id);
                        teleHub?.AddMacroProcessingFailures();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, $"Failed to process macro {{Empty}}", stringWithMacros ?? "");
                teleHub?.AddMacroProcessingFailures();
            }
        }

        public async Task<string> ResolveMacrosForDeviceAsync(int deviceId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!HasMacros)
            {
                return stringWithMacros;
            }

            IDevice device;
            try
            {
                device = macroResolvingEnvironment.CacheManagerDevice.GetDeviceById(deviceId);
                string result = null;

                // The lambda captures the result. If the batch swallowed an exception, the
                // callback never ran and result stays null. For example, a resolver failure yields
                // null, and the next line returns the template.
                await ResolveMacrosForDevicesAsync(new[] { device }, (_, resolvedMacros) => { result = resolvedMacros; }, cancellationToken);

                return result ?? stringWithMacros;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to process macro {Empty} for device {DeviceId}", stringWithMacros ?? "", deviceId);
                teleHub?.AddMacroProcessingFailures();

                // Every failure, including a failed device lookup, degrades to the unresolved
                // template instead of throwing.
                return stringWithMacros;
            }
        }
    }
}
