/*
 * Binds a semantic operation to a specific entity and device, resolving which inherited operations
 * feed it and how each of its inputs is converted from them. The first constructor keeps only the
 * device's action conversions that target this operation and looks up each source operation in the
 * extension entities. It then builds an EntityOperationInput for each input that is not hidden.
 * The second constructor reuses an existing instance's conversions and inherited operations and
 * only rebuilds the inputs. Events skip inherited operations and inputs entirely.
 */
using Serilog;

using Dratavo.Connect.SemanticEngine.Conversions;
using Dratavo.Connect.SemanticEngine.Parser;

using System.Reflection;

using Action = Dratavo.Connect.SemanticEngine.Parser.Action;

namespace Dratavo.Connect.SemanticEngine.Models.Operations;

public class SemanticEntityOperation : ISemanticEntityOperation
{
  private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

  public SemanticEntityOperation(
    IConversionEngine conversionEngine,
    IReadOnlyDictionary<string, ISemanticEntity> extensions,
    Device device,
    ISemanticEntity semanticEntity,
    ISemanticOperation operation)
  {
    Operation = operation;
    // Operation must be set before this line because the filter compares against Operation.Id.
    // ActionConversions in turn must be set before GetInheritedOperations and InitializeInputs,
    // since both read it.
    ActionConversions = GetActionConversions(device);
    InheritedOperations = Operation.IsEvent ? null : GetInheritedOperations(extensions);
    InputsDict = Operation.IsEvent ? null : InitializeInputs(semanticEntity, conversionEngine);
    // True when any input has a converter with more than one mapping function argument. For events
    // it is false, and the null InputsDict is never touched because && short-circuits.
    UsesDevicePropertyInConversion = !Operation.IsEvent && InputsDict!.Any(x => x.Value.InheritedOperationIdAndConverterMap.Values.Any(y => y.MappingFunctionArguments.Count > 1));
  }

  public SemanticEntityOperation(
    SemanticEntityOperation operation,
    ISemanticOperation semanticOperation,
    IConversionEngine conversionEngine,
    ISemanticEntity semanticEntity)
  {
    Operation = semanticOperation;
    ActionConversions = operation.ActionConversions;
    InheritedOperations = operation.InheritedOperations;
    InputsDict = Operation.IsEvent ? null : InitializeInputs(semanticEntity, conversionEngine);
    UsesDevicePropertyInConversion = !Operation.IsEvent && InputsDict!.Any(x => x.Value.InheritedOperationIdAndConverterMap.Values.Any(y => y.MappingFunctionArguments.Count > 1));
  }

  public ISemanticOperation Operation { get; }
  public IReadOnlyDictionary<string, ISemanticEntityOperation>? InheritedOperations { get; }
  public IReadOnlyDictionary<string, IEntityOperationInput>? InputsDict { get; }
  private IList<ActionConversionInheritedToSpecific>? ActionConversions { get; }
  public bool UsesDevicePropertyInConversion { get; }

  private Dictionary<string, IEntityOperationInput> InitializeInputs(ISemanticEntity device, IConversionEngine conversionEngine)
  {
    Dictionary<string, IEntityOperationInput> inputs = new();

    foreach (var input in Operation.InputsDict.Values)
    {
      // Hidden args are left out of the dictionary entirely rather than marked, so lookups by
      // their name fail.
      if (device.IsActionArgHidden(Operation.Id, input.Name))
      {
        Log.Information("Arg: {InputName} for action: {OperationId} for device type: {DeviceId} is hidden... skipping...", input.Name, Operation.Id, device.Id);
        continue;
      }

      var semanticInput = new EntityOperationInput(conversionEngine, InheritedOperations, ActionConversions, input);
      // Keyed by input name, so Dictionary.Add throws on a duplicate name.
      inputs.Add(semanticInput.Input.Name, semanticInput);
    }

    return inputs;
  }

  private Dictionary<string, ISemanticEntityOperation> GetInheritedOperations(IReadOnlyDictionary<string, ISemanticEntity> extensions)
  {
    Dictionary<string, ISemanticEntityOperation> inheritedOps = new();
    if (ActionConversions is null || !ActionConversions.Any())
    {
      return inheritedOps;
    }

    foreach (var actionConversion in ActionConversions)
    {
      // A conversion whose source device is not among the extensions, or whose source action is
      // not found there, is skipped without logging.
      if (GetExtensionEntity(extensions, actionConversion, out var extension))
      {
        if (extension.TryGetOperation(actionConversion.fromActionId, out var operation))
        {
          // Keyed by the found operation's id, so two conversions from the same source action make
          // Add throw.
          inheritedOps.Add(operation.Operation.Id, operation);
        }
      }
    }

    return inheritedOps;
  }

  private IList<ActionConversionInheritedToSpecific>? GetActionConversions(Device device) => device?.Conversions?.ActionConversions?.Where(c => c.toActionId.Equals(Operation.Id)).ToList();

  private bool GetExtensionEntity(IReadOnlyDictionary<string, ISemanticEntity> extensions, ActionConversionInheritedToSpecific actionConversion, out ISemanticEntity? extension)
  {
    extension = null;
    return extensions.TryGetValue(actionConversion.fromDeviceId, out extension);
  }

  public bool AnyArgsUsingDeviceStatePropertyForConversions(IEnumerable<string> providedArguments)
  {
    foreach (var conversion in ActionConversions!)
    {
      // Only arg conversions reading more than one input arg count. The result is true as soon as
      // any provided argument name appears as a key in such a conversion's input map.
      foreach (var conversionArgConversion in conversion.ArgConversion.Where(x => x.InputArgsMap.Count > 1))
      {
        foreach (var kvp in conversionArgConversion.InputArgsMap)
        {
          if (providedArguments.Contains(kvp.Key))
          {
            return true;
          }
        }
      }
    }

    return false;
  }
}
