/*
 * Holds firmware interpreters keyed by Name and is filled only through Add, which scripts reach
 * through the `store` scope variable. An interpreter added under an existing name replaces the
 * earlier one. Lookups are case-sensitive, and GetAll returns the dictionary's live value
 * collection.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Dratavo.Connect.SemanticEngine.Conversions.Interpreters;

public class FirmwareInterpretersStore : IScriptsStore<IFirmwareInterpreter>
{
    public string Name => @"Firmware Interpreter";

    private readonly Dictionary<string, IFirmwareInterpreter> interpreters = new();

    private static readonly ILogger Log =
        Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    public FirmwareInterpretersStore()
    {
    }

    public void Add(IFirmwareInterpreter interpreter)
    {
        if (interpreter == null)
        {
            throw new ArgumentNullException(@"Null converter");
        }

        interpreters[interpreter.Name] = interpreter;
        Log.Debug("Interpreter {InterpreterName} is added to Interpreter store", interpreter.Name);
    }

    public bool TryGet(string name, out IFirmwareInterpreter? interpreter)
    {
        return interpreters.TryGetValue(name, out interpreter);
    }

    public IEnumerable<IFirmwareInterpreter> GetAll()
    {
        return interpreters.Values;
    }
}
