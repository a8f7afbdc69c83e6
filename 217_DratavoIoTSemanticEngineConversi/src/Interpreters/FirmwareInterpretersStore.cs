/*
 * Holds firmware interpreters by name and starts empty. Callers or scripts add to it, and
 * FirmwareInterpreterEngine reads it by name or iterates all entries.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Serilog;

namespace Dratavo.IoT.SemanticEngine.Conversions.Interpreters
{
    public class FirmwareInterpretersStore : IScriptsStore<IFirmwareInterpreter>
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public string Name => "Firmware Interpreter";

        private readonly Dictionary<string, IFirmwareInterpreter> interpreters = new Dictionary<string, IFirmwareInterpreter>();

        public void Add(IFirmwareInterpreter interpreter)
        {
            if (interpreter == null)
            {
                throw new ArgumentNullException("Null converter");
            }

            // Overwrites any interpreter already under that name; keys are case-sensitive, and a
            // null Name makes the dictionary throw.
            interpreters[interpreter.Name] = interpreter;
            Log.Debug("Interpreter {InterpreterName} is added to Interpreter store", interpreter.Name);
        }

        public bool TryGet(string name, out IFirmwareInterpreter interpreter) => interpreters.TryGetValue(name, out interpreter);

        /// <summary>
        /// Returns a live view of the values, not a copy.
        /// </summary>
        public IEnumerable<IFirmwareInterpreter> GetAll() => interpreters.Values;
    }
}
