/*
 * For one input argument of a specific operation, builds the map from each inherited operation id
 * to the converter that turns that operation's arguments into this argument. The map is filled
 * once in the constructor and keyed by the inherited operation's id. Each converter gets the
 * inherited operation's matching input first, then one data point reference input for each extra
 * source name, which is how a device property can take part in a conversion.
 */
using Serilog;
using Dratavo.IoT.SemanticEngine.Conversions;
using Dratavo.IoT.SemanticEngine.Models.Converters;
using Dratavo.IoT.SemanticEngine.Parser;
using System.Reflection;

namespace Dratavo.IoT.SemanticEngine.Models.Operations
{
    public class EntityOperationInput : IEntityOperationInput
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public EntityOperationInput(IConversionEngine conversionEngine, IReadOnlyDictionary<string, ISemanticEntityOperation> inheritedOperations, IList<ActionConversionInheritedToSpecific> conversions, IOperationInput input)
        {
            Input = input;

            InheritedOperationIdAndConverterMap = GetFromAbstractValueConverter(conversionEngine, inheritedOperations, conversions, input);
        }

        public IOperationInput Input { get; }

        public IReadOnlyDictionary<string, IOperationConverter> InheritedOperationIdAndConverterMap { get; }

        /// <summary>
        /// Get the values from the <see cref="ArgConversion"/>
        /// </summary>
        /// <param name="conversionEngine"></param>
        /// <param name="conversions"></param>
        /// <param name="abstractOperations"></param>
        /// <param name="opInput"></param>
        /// <returns></returns>
        /// <exception cref="KeyNotFoundException"></exception>
        private Dictionary<string, IOperationConverter> GetFromAbstractValueConverter(IConversionEngine conversionEngine, IReadOnlyDictionary<string, ISemanticEntityOperation> abstractOperations, IList<ActionConversionInheritedToSpecific> conversions, IOperationInput opInput)
        {
            var result = new Dictionary<string, IOperationConverter>();

            // i.e get_HumidityMode does not exist
            if (abstractOperations == null)
            {
                return result;
            }

            // For each inherited operation, only the first conversion whose fromActionId matches
            // is used, and within it only the first ArgConversion whose outArgName equals this
            // input's name. Inherited operations with no match get no entry.
            foreach (var abstractOperation in abstractOperations.Values.ToList())
            {
                // Does the inherited operation id exist as the from value for the specific operation id
                var actionConversion = conversions.FirstOrDefault(c => c.fromActionId.Equals(abstractOperation.Operation.Id));

                // We can have multiple conversions for a single inherited operation based on the value type
                var conversion = actionConversion?.ArgConversion?.FirstOrDefault(c => c.outArgName.Equals(opInput.Name));

                if (conversion != null)
                {
                    var mappingArgs = new List<IOperationInput>();

                    // The first inputArgName must name an input of the inherited operation, or an
                    // error is logged and KeyNotFoundException is thrown. The list must also have
                    // at least one entry, since First throws on an empty sequence.
                    if (abstractOperation.Operation.InputsDict.TryGetValue(conversion.inputArgName.First(), out var abstractArg))
                    {
                        mappingArgs.Add(abstractArg);
                    }
                    else
                    {
                        Log.Error("Input arg {First} does not exist in abstract operation  {OperationId}", conversion.inputArgName.First(), abstractOperation.Operation.Id);
                        throw new KeyNotFoundException("Unexpected input arg for ArgConversion");
                    }

                    // Set the second input arg if it exists (only used in the PropertyMapping)
                    foreach (var datapointReference in conversion.inputArgName.Skip(1))
                    {
                        // Extra names become bare inputs that carry only a data point reference.
                        // For example, inputArgName ["level", "dp.mode"] gives two mapping
                        // arguments, and that count above one is what SemanticEntityOperation
                        // checks for device property use.
                        mappingArgs.Add(new OperationInput
                        {
                            DatapointReference = datapointReference
                        });
                    }

                    // Keys come from the inherited operations' own ids, and each inherited
                    // operation is visited once.
                    result.Add(abstractOperation.Operation.Id, new OperationConverter(conversionEngine, conversion.function, mappingArgs));
                }
            }

            return result;
        }
    }
}
