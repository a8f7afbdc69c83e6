/*
 * Model of an action or an event, built from parser objects or copied from another operation with
 * replacement inputs. Actions get a hint, severity, output type, hide rules and one input per
 * parser arg. Events carry only identity, domain and the abstract flag, with InputsDict null.
 * IsAbstract comes from the caller, while IsActionAbstract comes from the parser action.
 */
using Serilog;

using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Models.Hide;
using Dratavo.Connect.SemanticEngine.Parser;

using System.Reflection;
using System.Text.Json.Serialization;

using Action = Dratavo.Connect.SemanticEngine.Parser.Action;

namespace Dratavo.Connect.SemanticEngine.Models.Operations;

public class SemanticOperation : ISemanticOperation
{
  private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

  [JsonConstructor]
  public SemanticOperation()
  {
  }

  /// <summary>
  /// Sets only the id and the event flag, so every other member keeps its default and InputsDict is
  /// null here even for a non-event.
  /// </summary>
  public SemanticOperation(string id, bool isEvent)
  {
    Id = id;
    IsEvent = isEvent;
  }

  public SemanticOperation(Action action, string domainId, bool isAbstract)
  {
    Id = action.LongId;
    DomainId = domainId;
    Name = action.name;
    IsActionAbstract = action.isAbstract;
    Overrides = action.overrides;
    IsLongRunning = action.isLongRunning;
    IsPingAction = action.isPingAction;
    ActionSemanticType = action.ActionSemanticType;
    // Severity is assigned only when a hint exists. With no hint it keeps the enum's zero value.
    if (action.Hint is not null)
    {
      Hint = action.Hint.hintText;
      // Parsing ignores case and also accepts numeric text. Text that matches no member falls back
      // to Severity.None and is logged.
      if (Enum.TryParse<Severity>(action.Hint.severity, true, out var temp))
      {
        Severity = temp;
      }
      else
      {
        Severity = Severity.None;
        Log.Information("Severity set to default value of {None} for action {ActionId}", Severity.None, action.id);
      }
    }

    Output = action.DataType is null ? null : DataTypeFactory.Create(action.DataType);
    IsEvent = false;
    HideCondition = action.Hide is null ? null : new HideCondition(action.Hide);
    InputsDict = InitializeInputs(action);
    IsAbstract = isAbstract;
    ConnectionDependantExecution = action.ConnectionDependantExecution;
  }

  public SemanticOperation(Event eventOp, string domainId, bool isAbstract)
  {
    Id = eventOp.LongId;
    DomainId = domainId;
    Name = eventOp.name;
    // Event operations leave Severity, HideCondition, the action flags and
    // ConnectionDependantExecution at their defaults.
    Hint = null;
    IsEvent = true;
    Output = null;
    InputsDict = null;
    IsAbstract = isAbstract;
  }

  /// <summary>
  /// Copies every field of the given operation but replaces its inputs.
  /// </summary>
  public SemanticOperation(ISemanticOperation operation, Dictionary<string, IOperationInput> inputOverrides)
  {
    Id = operation.Id;
    DomainId = operation.DomainId;
    Name = operation.Name;
    IsActionAbstract = operation.IsActionAbstract;
    Overrides = operation.Overrides;
    IsLongRunning = operation.IsLongRunning;
    IsPingAction = operation.IsPingAction;
    ActionSemanticType = operation.ActionSemanticType;
    Hint = operation.Hint;
    Severity = operation.Severity;
    Output = operation.Output;
    IsEvent = operation.IsEvent;
    HideCondition = operation.HideCondition;
    // The given dictionary is stored by reference, so later changes to it show through InputsDict.
    InputsDict = inputOverrides;
    IsAbstract = operation.IsAbstract;
    ConnectionDependantExecution = operation.ConnectionDependantExecution;
  }

  public string Id { get; }
  public string DomainId { get; }
  public string Name { get; }
  public string? Hint { get; }
  public Severity Severity { get; }
  public IDataType? Output { get; }
  public bool IsEvent { get; }
  public IHideCondition? HideCondition { get; }
  public bool IsAbstract { get; }
  public bool IsActionAbstract { get; }
  public bool IsLongRunning { get; }
  public bool IsPingAction { get; }
  public List<string>? Overrides { get; }
  public ActionSemanticType ActionSemanticType { get; }
  public ConnectionDependantExecution ConnectionDependantExecution { get; }
  public IReadOnlyDictionary<string, IOperationInput>? InputsDict { get; } // Note: all operations will have inputs, we only use separate Events as special overload

  private Dictionary<string, IOperationInput> InitializeInputs(Action action)
  {
    Dictionary<string, IOperationInput> inputs = new();

    // Inputs are keyed by the built input's name, not by the ArgsMap key, and Add throws if two
    // args share a name.
    foreach (var input in action.ArgsMap)
    {
      OperationInput semanticInput = new OperationInput(input.Value);
      inputs.Add(semanticInput.Name, semanticInput);
    }

    return inputs;
  }
}
