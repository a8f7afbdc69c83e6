/*
 * Declares an engine that loads interpreters from a directory, finds them by name, and uses them
 * to read firmware files and to check or compare versions.
 */
namespace Dratavo.IoT.SemanticEngine.Conversions.Interpreters;

public interface IFirmwareInterpreterEngine
{
    /// <summary>
    /// Load Interpreter python files into memory.
    /// </summary>
    bool LoadDirectory(string directory);

    /// <summary>
    /// Takes the firmware as a byte array, while IFirmwareInterpreter.GetMetadata takes a
    /// List&lt;byte&gt;.
    /// </summary>
    FirmwareMetadata InterpretFirmware(string fileName, byte[] fileBytes);

    bool TryGet(string name, out IFirmwareInterpreter interpreter);

    bool ValidateFirmwareVersion(string version, string interpreterName);

    /// <summary>
    /// Takes the interpreter object itself, while version validation takes only an interpreter
    /// name.
    /// </summary>
    int CompareFirmwareVersions(string deviceStateFirmwareVersion, string firmwareFileVersion, IFirmwareInterpreter interpreter);
}
