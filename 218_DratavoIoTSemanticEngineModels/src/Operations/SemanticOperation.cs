/*
 * Model of an action or an event within a domain. The Parser.Action constructor copies the
 * action's flags, maps its hint severity, builds its output type and hide rule, and turns each
 * argument into an OperationInput keyed by name. Events carry only id, domain, name and abstract
 * flag, with null inputs and output. The copy constructor keeps every field of an existing
 * operation but swaps in a new set of inputs.
 */
using Serilog;
using Dratavo.IoT.SemanticEngine.Models.Data;
using Dratavo.IoT.SemanticEngine.Models.Hide;
using Dratavo.IoT.SemanticEngine.Parser;
using System.Reflection;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.SemanticEngine.Models.Operations
{
    public class SemanticOperation : ISemanticOperation
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        [JsonConstructor]
        public SemanticOperation()
        {
            // for JSON deserialization
        }

        /// <summary>
        /// Sets only the id and event flag, leaving inputs, output and every other field unset.
        /// </summary>
        public SemanticOperation(string id, bool isEvent)
        {
            Id = id;
            IsEvent = isEvent;
        }

        public SemanticOperation(Parser.Action action, string domainId, bool isAbstract)
        {
            Id = action.LongId;
            DomainId = domainId;
            Name = action.name;
            // IsActionAbstract comes from the action itself, while IsAbstract below comes from the
            // caller, so the two flags can differ.
            IsActionAbstract = action.isAbstract;
            Overrides = action.overrides;
            IsLongRunning = action.isLongRunning;
            IsPingAction = action.isPingAction;
            ActionSemanticType = action.ActionSemanticType;

            if (action.Hint != null)
            {
                Hint = action.Hint.hintText;
                // Parsing ignores case. Text that does not match a Severity name gives
                // Severity.None and an information log. Without a hint, Severity keeps its default
                // enum value.
                if (Enum.TryParse(action.Hint.severity, true, out Severity sev))
                {
                    Severity = sev;
                }
                else
                {
                    Severity = Severity.None;
                    Log.Information("Severity set to default value of {None} for action {ActionId}", Severity.None, action.id);
                }
            }

            Output = action.DataType != null ? DataTypeFactory.Create(action.DataType) : null;
            IsEvent = false;
            HideCondition = action.Hide != null ? new HideCondition(action.Hide) : null;
            InputsDict = InitializeInputs(action);
            IsAbstract = isAbstract;
            ConnectionDependantExecution = action.ConnectionDependantExecution;
        }

        public SemanticOperation(Parser.Event eventOp, string domainId, bool isAbstract)
        {
            Id = eventOp.LongId;
            DomainId = domainId;
            Name = eventOp.name;
            Hint = null;
            IsEvent = true;
            Output = null;
            // SemanticEntityOperation checks IsEvent before reading InputsDict, so this null
            // inputs dictionary is never enumerated through that class.
            InputsDict = null;
            IsAbstract = isAbstract;
        }

        /// <summary>
        /// Output and HideCondition are shared by reference with the source operation. The
        /// overrides dictionary is stored as it is, not copied, so later changes to it show through
        /// InputsDict.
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
            InputsDict = inputOverrides;
            IsAbstract = operation.IsAbstract;
            ConnectionDependantExecution = operation.ConnectionDependantExecution;
        }

        public string Id { get; }

        public string DomainId { get; }

        public string Name { get; }

        public string Hint { get; }

        public Severity Severity { get; }

        public IDataType Output { get; }

        public bool IsEvent { get; }

        public IHideCondition HideCondition { get; }

        public bool IsAbstract { get; }

        public bool IsActionAbstract { get; }

        public bool IsLongRunning { get; }

        public bool IsPingAction { get; }

        public List<string> Overrides { get; }

        public ActionSemanticType ActionSemanticType { get; }

        public ConnectionDependantExecution ConnectionDependantExecution { get; }

        public IReadOnlyDictionary<string, IOperationInput> InputsDict { get; }

        private Dictionary<string, IOperationInput> InitializeInputs(Parser.Action action)
        {
            var result = new Dictionary<string, IOperationInput>();

            // Inputs are keyed by the OperationInput's name, taken from arg.name, so two arguments
            // with the same name make Add throw.
            foreach (var argument in action.ArgsMap)
            {
                var input = new OperationInput(argument.Value);
                result.Add(input.Name, input);
            }

            return result;
        }
    }
}
