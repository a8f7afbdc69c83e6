/*
 * A named interpreter that covers a list of models, builds FirmwareMetadata from a file name and
 * the raw firmware bytes, checks raw version strings, and compares a device's version with a
 * firmware file's version.
 */
namespace Dratavo.IoT.SemanticEngine.Conversions;

using System.Collections.Generic;
using Dratavo.IoT.SemanticEngine.Conversions.Interpreters;

public interface IFirmwareInterpreter
{
    string Name
    {
        get;
    }

    List<string> Models
    {
        get;
    }

    FirmwareMetadata GetMetadata(string fileName, List<byte> firmwareBytes);

    bool ValidateVersion(string rawVersionString);

    int CompareVersions(string deviceStateVersion, string firmwareFileVersion);
}
