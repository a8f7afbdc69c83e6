/*
 * Identifies firmware files by asking each registered interpreter for metadata and taking the
 * first answer that has a version and at least one model. Its private store starts empty and gets
 * interpreters only from scripts loaded through LoadDirectory. Version validation looks an
 * interpreter up by name, while comparison goes straight to the interpreter passed in.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Serilog;

namespace Dratavo.IoT.SemanticEngine.Conversions.Interpreters
{
    public class FirmwareInterpreterEngine : IFirmwareInterpreterEngine
    {
        private readonly SemanticScriptEngine engine;

        private readonly FirmwareInterpretersStore store;

        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public FirmwareInterpreterEngine(SemanticScriptEngine engine)
        {
            store = new FirmwareInterpretersStore();
            this.engine = engine;
        }

        public FirmwareMetadata GetMetadata(IFirmwareInterpreter interpreter, string fileName, List<byte> bytes)
        {
            try
            {
                // Exceptions from the interpreter are reported through the script engine and
                // turned into null, so one failing interpreter doesn't stop the search.
                return interpreter.GetMetadata(fileName, bytes);
            }
            catch (System.Exception e)
            {
                engine.ReportError("Error executing " + interpreter.Name, e);
                return null;
            }
        }

        public FirmwareMetadata InterpretFirmware(string fileName, byte[] fileBytes)
        {
            // Converted once, and the same list instance is passed to every interpreter; a null
            // array makes ToList throw ArgumentNullException.
            var listBytes = fileBytes.ToList();

            // The order follows the dictionary's enumeration, which the Dictionary contract
            // doesn't define, so overlapping interpreters should not rely on it.
            foreach (var interpreter in store.GetAll())
            {
                var metadata = GetMetadata(interpreter, fileName, listBytes);

                if (CheckIsValidResult(metadata))
                {
                    return metadata;
                }
            }

            return null;
        }

        public bool ValidateFirmwareVersion(string version, string interpreterName)
        {
            if (!store.TryGet(interpreterName, out var interpreter))
            {
                Log.Error("No interpreter found wiht name: {InterpreterName}", interpreterName);
                return false;
            }

            if (!interpreter.ValidateVersion(version))
            {
                Log.Debug("Invalid version: {Version}", version);
                return false;
            }

            return true;
        }

        public int CompareFirmwareVersions(string deviceStateFirmwareVersion, string firmwareFileVersion, IFirmwareInterpreter interpreter)
        {
            // Has no exception handling here, and the sign convention of the result is whatever
            // the interpreter defines.
            return interpreter.CompareVersions(deviceStateFirmwareVersion, firmwareFileVersion);
        }

        public bool TryGet(string name, out IFirmwareInterpreter interpreter) => store.TryGet(name, out interpreter);

        public bool LoadDirectory(string directory) => engine.LoadScripts(directory, store);

        private bool CheckIsValidResult(FirmwareMetadata metadata)
        {
            if (metadata == null)
            {
                return false;
            }
            
            // Models must be non-null, because Any on null throws outside GetMetadata's try block.
            // An empty model list or an empty version counts as no match.
            if (metadata.Models.Any() && !string.IsNullOrEmpty(metadata.Version))
            {
                return true;
            }

            return false;
        }
    }
}
