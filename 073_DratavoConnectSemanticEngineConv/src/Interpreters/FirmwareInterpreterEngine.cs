/*
 * Selects and drives firmware interpreters that Python scripts load into this engine's store,
 * which starts empty. InterpretFirmware offers a file to each interpreter in turn and keeps the
 * first metadata that names at least one model and a non-empty version. An exception from an
 * interpreter is reported and treated as no result. Version validation looks an interpreter up by
 * name, while comparison uses one the caller already holds.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dratavo.Connect.SemanticEngine.Conversions.Interpreters;

public class FirmwareInterpreterEngine : IFirmwareInterpreterEngine
{
    private readonly SemanticScriptEngine engine;
    private readonly FirmwareInterpretersStore store;

    private static readonly ILogger Log =
        Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    public FirmwareInterpreterEngine(SemanticScriptEngine engine)
    {
        store = new FirmwareInterpretersStore();
        this.engine = engine;
    }

    public FirmwareMetadata? GetMetadata(IFirmwareInterpreter interpreter, string fileName,
                                         List<byte> bytes)
    {
        try
        {
            return interpreter.GetMetadata(fileName, bytes);
        }
        catch (Exception e)
        {
            engine.ReportError($@"Error executing {interpreter.Name}", e);
            return null;
        }
    }

    public FirmwareMetadata? InterpretFirmware(string fileName, byte[] fileBytes)
    {
        // Copied once into a List, so every interpreter receives the same list object; if one
        // interpreter changes it, later interpreters see the change.
        var bytes = fileBytes.ToList();
        // Store enumeration order decides which interpreter wins when several accept the file; an
        // empty store returns null.
        foreach (var interpreter in store.GetAll())
        {
            var metadata = GetMetadata(interpreter, fileName, bytes);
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

        if (!interpreter!.ValidateVersion(version))
        {
            Log.Debug("Invalid version: {Version}", version);
            return false;
        }

        return true;
    }

    public int CompareFirmwareVersions(string? deviceStateFirmwareVersion,
                                       string? firmwareFileVersion,
                                       IFirmwareInterpreter interpreter)
    {
        // The null-forgiving operators pass null versions straight through, so handling null is
        // left to the interpreter.
        return interpreter.CompareVersions(deviceStateFirmwareVersion!, firmwareFileVersion!);
    }

    public bool TryGet(string name, out IFirmwareInterpreter? interpreter)
    {
        return store.TryGet(name, out interpreter);
    }

    public bool LoadDirectory(string directory)
    {
        return engine.LoadScripts(directory, store);
    }

    private bool CheckIsValidResult(FirmwareMetadata? metadata)
    {
        if (metadata == null)
        {
            return false;
        }

        // A result with Version "2.1" but no models is rejected, which lets the loop try the next
        // interpreter.
        return metadata.Models.Any() && !string.IsNullOrEmpty(metadata.Version);
    }
}
