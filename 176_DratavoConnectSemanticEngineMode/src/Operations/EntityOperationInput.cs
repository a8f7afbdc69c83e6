/*
 * Pairs one operation input with the converters that map it from inherited operations. For each
 * inherited operation it finds the action conversion whose source action id matches, then the arg
 * conversion whose output name equals this input's name. From these it builds an
 * OperationConverter out of the conversion function and the inputs that function reads.
 */
using Serilog;

using Dratavo.Connect.SemanticEngine.Conversions;
using Dratavo.Connect.SemanticEngine.Models.Converters;
using Dratavo.Connect.SemanticEngine.Parser;

using System.Reflection;

namespace Dratavo.Connect.SemanticEngine.Models.Operations;

public class EntityOperationInput : IEntityOperationInput
{
  private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

  public EntityOperationInput(
    IConversionEngine conversionEngine,
    IReadOnlyDictionary<string, ISemanticEntityOperation>? inheritedOperations,
    IList<ActionConversionInheritedToSpecific>? conversions,
    IOperationInput input)
  {
    Input = input;
    InheritedOperationIdAndConverterMap = GetFromAbstractValueConverter(conversionEngine, inheritedOperations, conversions, input);
  }

  public IOperationInput Input { get; }
  public IReadOnlyDictionary<string, IOperationConverter> InheritedOperationIdAndConverterMap { get; }

  private Dictionary<string, IOperationConverter> GetFromAbstractValueConverter(
    IConversionEngine conversionEngine, 
    IReadOnlyDictionary<string, ISemanticEntityOperation>? abstractOperations,
    IList<ActionConversionInheritedToSpecific>? conversions,
    IOperationInput opInput)
  {
    var converterMap = new Dictionary<string, IOperationConverter>();

    // With no inherited operations the map is empty rather than null.
    if (abstractOperations is null)
    {
      return converterMap;
    }

    foreach (var abstractOperation in abstractOperations.Values.ToList())
    {
      var actionConversion = conversions?.FirstOrDefault(c => c.fromActionId.Equals(abstractOperation.Operation.Id));

      var argConversions = actionConversion?.ArgConversion?.FirstOrDefault(c => c.outArgName.Equals(opInput.Name));

      if (argConversions is not null)
      {

        List<IOperationInput> inputs = new List<IOperationInput>();

        // The first named input arg must exist in the abstract operation. A missing one is logged
        // and throws KeyNotFoundException, which aborts construction of the whole input.
        if (abstractOperation.Operation.InputsDict.TryGetValue(argConversions.inputArgName.First(), out var first))
        {
          inputs.Add(first);
        }
        else
        {
          Log.Error("Input arg {First} does not exist in abstract operation  {OperationId}", argConversions.inputArgName.First(), abstractOperation.Operation.Id);
          throw new KeyNotFoundException("Unexpected input arg for ArgConversion");
        }

        // Further arg names are not looked up. Each becomes a bare input referencing a data point
        // by that name, so a conversion naming "level" and "unit" yields the abstract operation's
        // level input plus a reference to unit.
        foreach (var inputArgName in argConversions.inputArgName.Skip(1))
        {
          inputs.Add(new OperationInput() { DatapointReference = inputArgName });
        }

        converterMap.Add(abstractOperation.Operation.Id, new OperationConverter(conversionEngine, argConversions.function, inputs));
      }
    }

    return converterMap;
  }
}
