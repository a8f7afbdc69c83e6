/*
 * Produces, for a single action and a set of devices, the action to send to each device after its
 * macros are resolved for that device. The constructor analyses the action's input values once
 * through the macros service and keeps the probes for inputs that contain macros. Both enumerators
 * use that stored analysis. When there are no macros, the unchanged action is reused. Otherwise
 * each device's integer id is resolved, and a separate action is built from the probes for each
 * device.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
using Dratavo.Connect.ManagementServer.Services.Macros;

namespace Dratavo.Connect.ManagementServer.Services.Actions
{
    /// <summary>
    /// Yields a pair (Action, IEnumerable TDevice) for each device for which the action will be requested.
    /// Macros will be resolved for each device, so the actions can be different.
    /// </summary>
    public class MacrosActionDevicesCollection<T>
    {
        Action action;
        IEnumerable<T> devices;
        /// <summary>
        /// Maps a device to the integer id passed to macro resolution; called once per device, and
        /// only when macros are present.
        /// </summary>
        Func<T, int> idResolver;

        IMacrosService macrosService;
        /// <summary>
        /// A dictionary of action inputs, together with the macro information they contain.
        /// </summary>
        Dictionary<string, List<IMacroProbe>> inputsOverrides;
       
        public bool HasMacros => inputsOverrides.Count > 0;

         public MacrosActionDevicesCollection(
            IMacrosService macrosService, 
            Action action, IEnumerable<T> devices, 
            Func<T, int> idResolver)
        {
            this.macrosService = macrosService;
            this.action = action;
            this.devices = devices;
            this.idResolver = idResolver;

            // Analysis happens once here, so every device shares the same probes and only
            // per-device resolution is repeated during enumeration.
            this.inputsOverrides = CheckMacrosInsideAction(action);
        }

        public async IAsyncEnumerable<(Action, IEnumerable<T>)> GetActionDevicesBatchesEnumerableAsync()
        {
            // Optimization: if no macros are present at all then just iterate once so that the entire batch is queued
            // at the same time rather than splitting it by individual device. 
            if (!HasMacros)
            {
                // With no macros, the whole device sequence is yielded as one batch, paired with
                // the original action.
                yield return (action, devices);
            }
            else
            {
                foreach (var device in devices)
                {
                    int deviceId = idResolver(device);
                    Action resolvedMacrosAction = await ResolveMacrosInActionForDeviceAsync(action, deviceId, inputsOverrides);
                    // Each device becomes its own one-element batch, because its resolved action
                    // may differ from every other device's.
                    yield return (resolvedMacrosAction, new[] { device });
                }
            }
        }

        public async IAsyncEnumerable<(Action Action, T Device)> GetActionDeviceEnumerableAsync()
        {
            // Captured once before the loop; the analysis never changes after construction.
            bool hasMacros = HasMacros;
            foreach (var device in devices)
            {
                if (!hasMacros)
                {
                    yield return (action, device);
                }
                else
                {
                    int deviceId = idResolver(device);

                    Action resolvedMacrosAction = await ResolveMacrosInActionForDeviceAsync(action, deviceId, inputsOverrides);

                    yield return (resolvedMacrosAction, device);
                }
            }
        }

        Dictionary<string, List<IMacroProbe>> CheckMacrosInsideAction(Action action)
        {
            Dictionary<string, List<IMacroProbe>> inputsContainingMacros = new Dictionary<string, List<IMacroProbe>>();
            foreach (var input in action.Inputs)
            {
                // Inputs whose value list is missing at any level are skipped and never treated as
                // containing macros.
                if (input.Value?.Values?.Value == null) continue;

                bool containsMacros = false;
                var macroProbes = new List<IMacroProbe>();
                foreach (var v in input.Value.Values.Value)
                {
                    var analyzedMacro = macrosService.AnalyzeString(v);
                    // A probe is kept for every value, not only the ones holding macros.
                    // Resolution then yields exactly one string per original value, in the same
                    // order.
                    macroProbes.Add(analyzedMacro);
                    containsMacros |= analyzedMacro.HasMacros;
                }

                if (containsMacros)
                {
                    // Only inputs with at least one macro are recorded. Inputs absent from the
                    // dictionary are not included in the overrides passed to the update helper.
                    inputsContainingMacros[input.Key] = macroProbes;
                }
            }

            return inputsContainingMacros;
        }

        async Task<Action> ResolveMacrosInActionForDeviceAsync(Action action, int deviceId, Dictionary<string, List<IMacroProbe>> inputsOverrides)
        {
            Dictionary<string, IEnumerable<string>> overridesValues = new Dictionary<string, IEnumerable<string>>();
            foreach (var overrides in inputsOverrides)
            {
                var values = new List<string>();
                foreach (var overrideMacro in overrides.Value)
                {
                    // Values are resolved one at a time in order; each await completes before the
                    // next probe starts.
                    string newString = await overrideMacro.ResolveMacrosForDeviceAsync(deviceId);
                    values.Add(newString);
                }
                overridesValues[overrides.Key] = values;
            }

            // Overrides are keyed by input name, and each holds the resolved strings for that
            // device.
            return ActionCreationHelper.CloneAndUpdateAction(action, overridesValues);
        }


    }
}
