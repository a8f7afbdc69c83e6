/*
 * Parses a string with macros once into a template and then resolves it for devices. The batch
 * method reuses one resolving context, sets its Device for each device, and hands each result to a
 * callback. A failure for one device is logged and counted, and the loop moves on to the next
 * device. Cancellation or any other failure outside the per-device step ends the batch and is
 * logged, not thrown. The single-device method looks the device up by id and runs the batch path.
 * A string with no macros is returned unchanged.
 */
using System.Reflection;
using Serilog;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Services.Macros
{
    internal class MacroProbe : IMacroProbe
    {
        public bool HasDeviceRelatedMacros => macroTemplate?.HasMacros ?? false;
        public bool HasMacros => macroTemplate?.HasMacros ?? false;
        public IReadOnlyList<IStringPart> StringParts => macroTemplate.StringParts;
        public string StringWithMacros => stringWithMacros;

        public MacroProbe(string stringWithMacros, MacrosCounterTeleHub teleHub, AllMacrosCollection allMacros, MacroResolvingEnvironment macroResolvingEnvironment)
        {
            this.stringWithMacros = stringWithMacros;
            this.teleHub = teleHub;
            this.allMacros = allMacros;
            this.macroResolvingEnvironment = macroResolvingEnvironment;
            // The template is built in the constructor, so parsing happens once per probe and not
            // once per device.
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
                // A null callback returns before the telemetry stopwatch starts, so no resolving
                // is counted.
                if (perDeviceCallback == null)
                    return;

                // teleHub may be null; sw is then null, and the using block skips disposal. The
                // stopwatch covers the whole batch, callbacks included.
                var sw = teleHub?.StartMacroResolving();
                using (sw)
                {
                    // One context is shared for the loop; Device is overwritten on each pass,
                    // which works because each resolution is awaited before the next starts.
                    var context = new MacroResolvingContext(macroResolvingEnvironment);
                    foreach (var device in devices)
                    {
                        // This throw sits outside the per-device catch, so the outer catch takes
                        // it, logs it and counts it; the returned task completes normally and is
                        // not canceled.
                        cancellationToken.ThrowIfCancellationRequested();
                        try
                        {
                            if (HasMacros)
                                context.Device = device;
                            // Without macros, the raw string is passed on and the device is never
                            // touched.
                            var resolvedMacros = HasMacros ? await macroTemplate.ResolveMacrosAsync(context, cancellationToken) : stringWithMacros;
                            perDeviceCallback(device, resolvedMacros);
                        }
                        catch (Exception exc)
                        {
                            Log.Error(exc, "Failed to process macro {Empty} for device id {DeviceId}", stringWithMacros ?? "", device.Id);
                            teleHub?.AddMacroProcessingFailures();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Failed to process macro {Empty}", stringWithMacros ?? "");
                teleHub?.AddMacroProcessingFailures();
            }
        }

        /// <summary>
        /// If there are no macros, the method returns early and skips the device lookup entirely.
        /// </summary>
        public async Task<string> ResolveMacrosForDeviceAsync(int deviceId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!HasMacros)
                return stringWithMacros;

            try
            {
                var device = macroResolvingEnvironment.CacheManagerDevice.GetDeviceById(deviceId);
                string result = null;
                await ResolveMacrosForDevicesAsync(new[] { device }, (_, resolvedMacros) => result = resolvedMacros, cancellationToken);
                return result ?? stringWithMacros;
            }
            catch (Exception exc)
            {
                // This mainly catches failures from the device lookup or cancellation; the caller
                // always gets a string back.
                Log.Error(exc, "Failed to process macro {Empty} for device {DeviceId}", stringWithMacros ?? "", deviceId);
                teleHub?.AddMacroProcessingFailures();
                return stringWithMacros;
            }
        }

        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        private MacrosCounterTeleHub teleHub;
        private AllMacrosCollection allMacros;
        private MacroResolvingEnvironment macroResolvingEnvironment;
        private MacroTemplateString macroTemplate;
        private string stringWithMacros;
    }
}
