/*
 * Carries a firmware version string and its model collection, both set at construction.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.SemanticEngine.Conversions.Interpreters;

public class FirmwareMetadata
{
    public FirmwareMetadata(string version, ICollection<string> models)
    {
        Version = version;
        Models = models;
    }

    public string Version { get; }
    public ICollection<string> Models { get; }
}
