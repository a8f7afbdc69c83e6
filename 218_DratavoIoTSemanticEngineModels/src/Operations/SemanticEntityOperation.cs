/*
 * Binds a semantic operation to one device entity. It finds the device's action conversions that
 * target this operation, resolves the inherited operations they come from in extension entities,
 * and builds a converter-aware input for each argument that is not hidden. Events skip all of
 * this, so their inherited operations and inputs are null. UsesDevicePropertyInConversion is true
 * when some converter takes more than one mapping argument.
 */
using Serilog;
using Dratavo.IoT.SemanticEngine.Conversions;
using Dratavo.IoT.SemanticEngine.Parser;
using System.Reflection;

namespace Dratavo.IoT.SemanticEngine.Models.Operations
{
    public class SemanticEntityOperation : ISemanticEntityOperation
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public SemanticEntityOperation(IConversionEngine conversionEngine, IReadOnlyDictionary<string, ISemanticEntity> extensions, Device device, ISemanticEntity semanticEntity, ISemanticOperation operation)
        {
            // The order of these assignments matters. GetActionConversions reads Operation.Id,
            // GetInheritedOperations reads ActionConversions, InitializeInputs passes
            // InheritedOperations to each EntityOperationInput, and the final flag reads
            // InputsDict.
            Operation = operation;
            ActionConversions = GetActionConversions(device);
            InheritedOperations = Operation.IsEvent ? null : GetInheritedOperations(extensions);
            InputsDict = Operation.IsEvent ? null : InitializeInputs(semanticEntity, conversionEngine);
            UsesDevicePropertyInConversion = Operation.IsEvent ? false : InputsDict.Any(x => x.Value.InheritedOperationIdAndConverterMap.Values.Any(y => y.MappingFunctionArguments.Count > 1));
        }

        /// <summary>
        /// Reuses the conversions and inherited operations already resolved by another instance. It
        /// rebuilds only the inputs, against the given operation and entity.
        /// </summary>
        public SemanticEntityOperation(SemanticEntityOperation operation, ISemanticOperation semanticOperation, IConversionEngine conversionEngine, ISemanticEntity semanticEntity)
        {
            Operation = semanticOperation;
            ActionConversions = operation.ActionConversions;
            InheritedOperations = operation.InheritedOperations;
            InputsDict = Operation.IsEvent ? null : InitializeInputs(semanticEntity, conversionEngine);
            UsesDevicePropertyInConversion = Operation.IsEvent ? false : InputsDict.Any(x => x.Value.InheritedOperationIdAndConverterMap.Values.Any(y => y.MappingFunctionArguments.Count > 1));
        }

        public ISemanticOperation Operation { get; }

        public IReadOnlyDictionary<string, ISemanticEntityOperation> InheritedOperations { get; }

        public IReadOnlyDictionary<string, IEntityOperationInput> InputsDict { get; }

        private IList<ActionConversionInheritedToSpecific> ActionConversions { get; }

        // true if the any of the operation inputs use a device property in their conversions for abstracted operations (i.e not true for native actions)
        public bool UsesDevicePropertyInConversion { get; }

        private Dictionary<string, IEntityOperationInput> InitializeInputs(ISemanticEntity device, IConversionEngine conversionEngine)
        {
            var inputs = new Dictionary<string, IEntityOperationInput>();

            foreach (var argument in Operation.InputsDict.Values)
            {
                // Hidden arguments get no entry in InputsDict, so they have no converters and do
                // not count towards UsesDevicePropertyInConversion.
                var isHidden = device.IsActionArgHidden(Operation.Id, argument.Name);

                if (isHidden)
                {
                    Log.Information("Arg: {InputName} for action: {OperationId} for device type: {DeviceId} is hidden... skipping...",
                        argument.Name, Operation.Id, device.Id);
                    continue;
                }

                var operationInput = new EntityOperationInput(conversionEngine, InheritedOperations, ActionConversions, argument);
                inputs.Add(operationInput.Input.Name, operationInput);
            }

            return inputs;
        }

        /// <summary>
        /// Helper method for getting operations that are inherited from the extension
        /// </summary>
        /// <param name="extensions">Extensions that this operation is available in</param>
        /// <returns>All inherited operations</returns>
        private Dictionary<string, ISemanticEntityOperation> GetInheritedOperations(IReadOnlyDictionary<string, ISemanticEntity> extensions)
        {
            // An empty result rather than null matters here: EntityOperationInput then loops over
            // nothing and never touches the conversion list, which may be null.
            var result = new Dictionary<string, ISemanticEntityOperation>();

            // Only get inherited actions for actions
            if (ActionConversions == null || !ActionConversions.Any())
            {
                return result;
            }

            //For each conversion, lookup the device extension and its operation
            foreach (var actionConversion in ActionConversions)
            {
                // A conversion whose source extension or source action cannot be found is skipped
                // silently. Two conversions that resolve to the same operation id make Add throw
                // ArgumentException.
                if (GetExtensionEntity(extensions, actionConversion, out var extension) &&
                    extension.TryGetOperation(actionConversion.fromActionId, out var operation))
                {
                    result.Add(operation.Operation.Id, operation);
                }
            }

            return result;
        }

        private IList<ActionConversionInheritedToSpecific> GetActionConversions(Device device)
        {
            // Returns null when the device, its conversions or its action conversion list is null,
            // and an empty list when none target this operation. Callers handle both cases.
            return device?.Conversions?.ActionConversions?.Where(c => c.toActionId.Equals(Operation.Id)).ToList();
        }

        private bool GetExtensionEntity(IReadOnlyDictionary<string, ISemanticEntity> extensions, ActionConversionInheritedToSpecific actionConversion, out ISemanticEntity extension)
        {
            extension = null;
            return extensions.TryGetValue(actionConversion.fromDeviceId, out extension);
        }

        public bool AnyArgsUsingDeviceStatePropertyForConversions(IEnumerable<string> providedArguments)
        {
            if (ActionConversions == null)
            {
                return false;
            }

            foreach (var actionConversion in ActionConversions)
            {
                // Only conversions that map more than one source argument are checked, and a null
                // ArgConversion list counts as empty.
                foreach (var argConversion in (actionConversion.ArgConversion ?? new List<ArgConversion>()).Where(x => x.InputArgsMap.Count > 1))
                {
                    foreach (var input in argConversion.InputArgsMap)
                    {
                        // For example, with providedArguments ["level"] and an InputArgsMap keyed
                        // by "level" and "dp.mode", this returns true. A map keyed only by "level"
                        // is skipped by the count filter above.
                        if (providedArguments.Contains(input.Key))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
