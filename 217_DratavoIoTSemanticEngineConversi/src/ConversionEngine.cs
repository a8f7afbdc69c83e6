/*
 * Runs converters by name through a store that each instance builds for itself with the built-in
 * converters already in it. Script converters are loaded into that same store through the script
 * engine. Converter failures become null.
 */
using System;
using Serilog;

namespace Dratavo.IoT.SemanticEngine.Conversions
{
    public class ConversionEngine : IConversionEngine
    {
        private readonly SemanticScriptEngine engine;
        private readonly IConvertersStore store;
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                

        /// <summary>
        /// The given engine handles script loading and error reporting; the store is still private
        /// to this instance.
        /// </summary>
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

        public string ExecuteFunction(IConverter converter, string[] args)
        {
            if (args == null)
            {
                Log.Error("Converter arguments are NULL");
                return null;
            }

            try
            {
                // Returns the result's ToString; a null result stays null, and a thrown exception
                // is formatted by the script engine, logged with the converter's name and turned
                // into null.
                return converter.Execute(args)?.ToString();
            }
            catch (Exception e)
            {
                engine.ReportError("Error executing " + converter.Name, e);
                return null;
            }
        }

        public bool TryGetConverter(string name, out IConverter converter) => store.TryGetConverter(name, out converter);

        public bool LoadConverters(string directory) => engine.LoadScripts(directory, store);

        public bool LoadConverter(string file) => engine.LoadScript(file, store);
    }
}
