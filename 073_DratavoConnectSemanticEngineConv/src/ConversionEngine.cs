/*
 * Runs named converters for callers. It owns a ConvertersStore seeded with built-ins and lets
 * Python scripts, from a folder or a single file, add to that store through the
 * SemanticScriptEngine. It then executes a chosen converter and turns its result into text.
 * Failures do not propagate; they are logged and come back as null.
 */
using Serilog;
using System;
using System.Reflection;

namespace Dratavo.Connect.SemanticEngine.Conversions;

public class ConversionEngine : IConversionEngine
{
    private readonly SemanticScriptEngine engine;
    private readonly IConvertersStore store;

    private static readonly ILogger Log =
        Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    public ConversionEngine(SemanticScriptEngine engine)
    {
        store = new ConvertersStore();
        this.engine = engine;
    }

    public ConversionEngine()
    {
        store = new ConvertersStore();
        engine = new SemanticScriptEngine();
    }

    public string? ExecuteFunction(IConverter converter, string[] args)
    {
        if (args == null)
        {
            Log.Error("Converter arguments are NULL");
            return null;
        }

        try
        {
            // Any exception from Execute, including one thrown when a converter returns null and
            // ToString is called on it, is reported through the script engine's formatter and
            // yields null.
            return converter.Execute(args).ToString();
        }
        catch (Exception e)
        {
            engine.ReportError($@"Error executing {converter.Name}", e);
            return null;
        }
    }

    public bool TryGetConverter(string name, out IConverter? converter)
    {
        return store.TryGetConverter(name, out converter);
    }

    public bool LoadConverters(string directory)
    {
        return engine.LoadScripts<IConverter>(directory, store);
    }

    public bool LoadConverter(string file)
    {
        return engine.LoadScript<IConverter>(file, store);
    }
}
