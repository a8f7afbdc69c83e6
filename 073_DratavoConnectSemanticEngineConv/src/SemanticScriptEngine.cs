/*
 * Hosts an IronPython engine whose scripts register plugin objects into a store supplied by the
 * caller. Construction runs a Python bootstrap that swaps the import function for a prefix
 * allowlist, replaces several builtins with a function that raises, and puts blocking objects into
 * sys.modules for a list of modules. Python stdout and stderr are then routed to the debug log.
 * LoadScripts and LoadScript run each .py file in a fresh scope holding the target store as
 * `store`. Failures go through ReportError, which the conversion and firmware engines also use.
 */
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using Microsoft.Scripting.Utils;
using Serilog;
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Dratavo.Connect.SemanticEngine.Conversions;

public class SemanticScriptEngine
{
    /// <summary>
    /// The bootstrap is applied to this engine once, in the constructor, so scripts must run
    /// through this instance to be subject to the import allowlist.
    /// </summary>
    private readonly ScriptEngine engine;

    // Allowed global packages
    private static readonly string[] AllowedPrefixes =
    [
        // System
        "clr",
        "re",
        "math",
        "datetime",
        "collections",

        // Internal environment
        "Dratavo.Connect.SemanticEngine.Conversions",
        "System.Collections.Generic"
    ];

    /// <summary>
    /// Python script to sandbox prefixes
    /// </summary>
    private const string SandboxBootstrapCode = @"import sys
import builtins

# ----- guarded importer -----
ALLOWED_PREFIXES = list(ALLOWED_PREFIXES)

_real_import = builtins.__import__

def _is_allowed_module(name: str) -> bool:
    # Prefix-based allowlist for dotted modules
    for prefix in ALLOWED_PREFIXES:
        if name == prefix or name.startswith(prefix + "".""):
            return True
    return False


def guarded_import(name, globals=None, locals=None, fromlist=(), level=0):
    # Forbid relative imports entirely
    # level > 0 means a relative import like ""from . import x""
    if level not in (0,):
        raise ImportError(""Relative imports are not allowed"")

    if not _is_allowed_module(name):
        raise ImportError(""Import %r not allowed by policy"" % name)

    module = _real_import(name, globals, locals, fromlist, level)
    if fromlist or _is_allowed_module(name.split(""."")[0]):
        return module

    # Without a fromlist a dotted import binds its top-level package (for ""System.Collections.Generic""
    # all of System). Hand back stand-in packages that hold only the path down to the allowed module.
    parts = name.split(""."")
    for part in parts[1:]:
        module = getattr(module, part)
    for i in range(len(parts) - 1, 0, -1):
        holder = type(sys)(""."".join(parts[:i]))
        setattr(holder, parts[i], module)
        module = holder
    return module


# Patch the import mechanism
builtins.__import__ = guarded_import

# ----- disable risky builtins -----
def _blocked(*args, **kwargs):
    raise RuntimeError(""This function is disabled in this environment"")


for _name in [""open"", ""file"", ""execfile"", ""reload"", ""compile"", ""eval"", ""input"", ""raw_input""]:
    if hasattr(builtins, _name):
        setattr(builtins, _name, _blocked)


# ----- Poison common escape hatches -----
class _BlockedModule:
    def __getattr__(self, name):
        raise RuntimeError('Access to this module is blocked')

# block process spawning
for _mod_name in [
    # Process + OS interaction
   ""subprocess"",
   ""os"",
   ""pty"",
   ""resource"",
   ""signal"",

   # Network / remote access (Py2 + Py3 names)
   ""socket"",
   ""ssl"",
   ""httplib"", # Py2 name, kept in case scripts try it
   ""http"",
   ""http.client"",
   ""urllib"", # package, blocks urllib.request etc. via this
   ""urllib2"", # Py2 name, kept for compatibility
   ""ftplib"",
   ""smtplib"",
   ""telnetlib"",
   ""imaplib"",
   ""poplib"",
   ""xmlrpclib"", # Py2
   ""xmlrpc"",
   ""xmlrpc.client"",

   # Dynamic code / introspection / native access
   ""ctypes"",
   ""inspect"",
   ""imp"", # legacy, but may be used by old scripts
   ""importlib"",
   ""runpy"",
   ""code"",
   ""codeop"",
   ""marshal"",
   ""pickle"",
   ""cPickle"", # Py2 alias; harmless to block by name
]:
    sys.modules[_mod_name] = _BlockedModule()";

    private static readonly ILogger Log =
        Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Order matters: the bootstrap runs inside CreateSandboxedEngine, then the streams are set,
    /// and both happen before any script can load.
    /// </summary>
    public SemanticScriptEngine()
    {
        engine = CreateSandboxedEngine();
        SetStreams();
    }

    /// <summary>
    /// Returns false only when the directory is missing or enumeration throws. A script that fails
    /// is logged and skipped, so true means the folder was processed, not that every script loaded.
    /// </summary>
    public bool LoadScripts<T>(string directory, IScriptsStore<T> store)
    {
        try
        {
            if (!Directory.Exists(directory))
            {
                Log.Error("{StoreName} scripts directory {Directory} is not found", store.Name,
                          directory);
                return false;
            }

            // Only top-level *.py files are read. GetFiles guarantees no order, so when two
            // scripts register the same name, which one survives depends on enumeration order.
            var converters = Directory.GetFiles(directory, @"*.py", SearchOption.TopDirectoryOnly);

            foreach (var scriptPath in converters)
            {
                if (!LoadScript(scriptPath, store, true))
                {
                    Log.Error("Can't load {StoreName} {Path}", store.Name, scriptPath);
                }
            }

            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to process {StoreName}.", store.Name);
            return false;
        }
    }

    /// <summary>
    /// Checks that the file exists first so a missing file gets its own message. Returns true only
    /// when the script compiled and ran to completion.
    /// </summary>
    public bool LoadScript<T>(string file, IScriptsStore<T> store)
    {
        try
        {
            if (!File.Exists(file))
            {
                Log.Error("Script file {File} is not found", file);
                return false;
            }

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

    /// <summary>
    /// A null or empty source returns false before the engine is used. isFile chooses between
    /// treating source as a path or as Python text; both callers pass true.
    /// </summary>
    private bool LoadScript<T>(string source, IScriptsStore<T> store, bool isFile)
    {
        if (string.IsNullOrEmpty(source))
        {
            Log.Error("Empty or null source");
            return false;
        }

        try
        {
            // Setup failures, such as an unreadable path, land in the catch below and are logged
            // with only the file name.
            var script = isFile
                ? engine.CreateScriptSourceFromFile(source)
                : engine.CreateScriptSourceFromString(source);
            return LoadScript(script, store);
        }
        catch (Exception e)
        {
            ReportError($@"Error loading plugin ""{Path.GetFileName(source)}""", e);
        }

        return false;
    }

    private bool LoadScript<T>(ScriptSource? script, IScriptsStore<T> store)
    {
        if (script == null)
        {
            Log.Error("Null script");
            return false;
        }

        try
        {
            // Compiling first raises a syntax error as SyntaxErrorException before any statement
            // runs, so a malformed file adds nothing to the store.
            script.Compile();
            // A new scope per script keeps one script's globals out of the next; `store` is the
            // only host object placed in it.
            var scope = engine.CreateScope();
            scope.SetVariable(@"store", store);
            // Objects the script added before raising stay in the store; only the return value
            // signals the failure.
            script.Execute(scope);
        }
        catch (Microsoft.Scripting.SyntaxErrorException e)
        {
            ReportError($@"Syntax error in {script}", e);
            return false;
        }
        catch (IronPython.Runtime.Exceptions.SystemExitException e)
        {
            // A call to sys.exit raises this exception; it is caught separately so exit calls show
            // up distinctly in the log and the script counts as failed.
            ReportError($@"SystemExit in {script}", e);
            return false;
        }
        catch (Exception e)
        {
            ReportError($@"Error loading plugin {script}", e);
            return false;
        }

        Log.Debug("Successfully loaded script {ScriptSource} ", script);

        return true;
    }

    /// <summary>
    /// Formats the exception with the engine's ExceptionOperations, which gives Python-style
    /// traceback text for script errors, and logs it under the title.
    /// </summary>
    public void ReportError(string title, Exception e)
    {
        var operations = engine.GetService<ExceptionOperations>();
        Log.Error(@"{Title} {FormatException}", title, operations.FormatException(e));
    }

    /// <summary>
    /// One PythonStream serves both stdout and stderr, so print output and error text from scripts
    /// both become debug log entries.
    /// </summary>
    private void SetStreams()
    {
        var stream = new PythonStream();
        engine.Runtime.IO.SetOutput(stream, Encoding.UTF8);
        engine.Runtime.IO.SetErrorOutput(stream, Encoding.UTF8);
    }

    private static ScriptEngine CreateSandboxedEngine()
    {
        var engine = Python.CreateEngine();

        // The search paths become only the Lib folder beside the IronPython assembly, so an
        // assembly in /app gives /app/Lib, from which allowed modules such as re or datetime
        // resolve.
        var ipyLib = Path.GetFullPath(Path.Combine(
                                          Path.GetDirectoryName(typeof(Python).Assembly.Location)!,
                                          @"Lib"));
        engine.SetSearchPaths([ipyLib]);

        RunBootstrap(engine);
        return engine;
    }

    /// <summary>
    /// Runs in a scope that is then discarded. Its effect outlasts that scope because it edits
    /// builtins.__import__, the builtin functions and sys.modules rather than defining names in the
    /// scope.
    /// </summary>
    private static void RunBootstrap(ScriptEngine engine)
    {
        var scope = engine.CreateScope();

        // The bootstrap copies this array into a Python list and matches whole dotted segments. So
        // "re" admits "re" but refuses "requests", "collections" admits "collections.abc", and
        // relative imports are refused outright.
        scope.SetVariable(@"ALLOWED_PREFIXES", AllowedPrefixes);

        var src = engine.CreateScriptSourceFromString(SandboxBootstrapCode);
        // Without a fromlist, "import System.Collections.Generic" would bind all of System, since
        // "System" alone is not allowed. The bootstrap instead returns new module objects that
        // hold only the path down to Generic.
        src.Execute(scope);
    }
}
