/*
 * Hosts an IronPython engine that runs Python scripts against a store and formats script errors
 * for the log. Each script is compiled, then run in a new scope where the variable store is bound
 * to the caller's store. Python output and error text go to the debug log, and load failures come
 * back as false rather than exceptions.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Serilog;
using Dratavo.IoT.SemanticEngine.Core;

namespace Dratavo.IoT.SemanticEngine.Conversions
{
    public class SemanticScriptEngine
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ScriptEngine engine;

        public SemanticScriptEngine()
        {
            // Streams are set right after creation, before any script can run.
            engine = Python.CreateEngine();
            SetStreams();
        }

        public bool LoadScripts<T>(string directory, IScriptsStore<T> store)
        {
            try
            {
                if (!Directory.Exists(directory))
                {
                    Log.Error("{StoreName} scripts directory {Directory} is not found", store.Name, directory);
                    return false;
                }

                // Only the top level is searched; subfolders are ignored.
                foreach (var file in Directory.GetFiles(directory, "*.py", SearchOption.TopDirectoryOnly))
                {
                    // A failing file is logged and skipped, and the loop goes on, so the method
                    // returns true even if every script failed.
                    if (!LoadScript(file, store, true))
                    {
                        Log.Error("Can't load {StoreName} {Path}", store.Name, file);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // Scripts loaded before the error stay in the store.
                Log.Error(e, "Failed to process {StoreName}.", store.Name);
                return false;
            }
        }

        public bool LoadScript<T>(string file,IScriptsStore<T> store)
        {
            try
            {
                if (!File.Exists(file))
                {
                    Log.Error("Script file {File} is not found", file);
                    return false;
                }

                // The file overload already reports its own failures, so a failed load logs twice.
                if (!LoadScript(file, store, true))
                {
                    Log.Error("Can't load {StoreName} {File}", store.Name, file);
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to process {StoreName}.", store.Name);
                return false;
            }
        }

        private bool LoadScript<T>(string source, IScriptsStore<T> store, bool isFile)
        {
            // Both callers pass file paths with isFile set to true.
            if (string.IsNullOrEmpty(source))
            {
                Log.Error("Empty or null source");
                return false;
            }

            try
            {
                var scriptSource = isFile ? engine.CreateScriptSourceFromFile(source) : engine.CreateScriptSourceFromString(source);
                        
                return LoadScript(scriptSource, store);
            }
            catch (Exception e)
            {
                ReportError($"Error loading plugin \"{Path.GetFileName(source)}\"", e);
            }

            return false;
        }

        private bool LoadScript<T>(ScriptSource script, IScriptsStore<T> store)
        {
            if (script == null)
            {
                Log.Error("Null script");
                return false;
            }

            try
            {
                // Compiling first raises syntax errors as SyntaxErrorException before any script
                // code runs or sees the store.
                script.Compile();
                // A fresh scope per script keeps one script's globals out of the next.
                var scope = engine.CreateScope();
                scope.SetVariable("store", store);
                // Running the script is what lets it add to the store; anything added before an
                // exception stays there.
                script.Execute(scope);
            }
            catch (SyntaxErrorException e)
            {
                ReportError($"Syntax error in {script}", e);
                return false;
            }
            catch (IronPython.Runtime.Exceptions.SystemExitException e)
            {
                // A script that calls sys.exit ends up here, and only that script counts as
                // failed.
                ReportError($"SystemExit in {script}", e);
                return false;
            }
            catch (Exception e)
            {
                ReportError($"Error loading plugin {script}", e);
                return false;
            }

            Log.Debug("Successfully loaded script {ScriptSource} ", script);

            return true;
        }

        public void ReportError(string title, Exception e)
        {
            var eo = engine.GetService<ExceptionOperations>();
            Log.Error("{Title} {FormatException}", title, eo.FormatException(e));
        }

        private void SetStreams()
        {
            // One stream serves both output and error, so the two are interleaved in the debug
            // log.
            var output = new PythonStream();
            engine.Runtime.IO.SetOutput(output, Encoding.UTF8);
            engine.Runtime.IO.SetErrorOutput(output, Encoding.UTF8);
        }
    }
}
