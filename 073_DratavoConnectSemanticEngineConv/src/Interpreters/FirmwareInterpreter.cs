/*
 * Base for firmware interpreters: it holds the Name used as the store key and an initially empty
 * Models list, and leaves metadata extraction, version validation and comparison to subclasses.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.SemanticEngine.Conversions.Interpreters;

public abstract class FirmwareInterpreter : IFirmwareInterpreter
{
    public List<string> Models { get; } = [];

    public string Name { get; }

    protected FirmwareInterpreter(string name)
    {
        Name = name;
    }

    public abstract FirmwareMetadata GetMetadata(string fileName, List<byte> firmwareBytes);
    public abstract bool ValidateVersion(string rawVersionString);
    public abstract int CompareVersions(string deviceStateVersion, string firmwareFileVersion);
}
