/*
 * Base for firmware interpreters: keeps a fixed name and a models list that starts empty and is
 * never replaced but can be added to. Metadata reading, version checking and comparison are left
 * to subclasses.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.SemanticEngine.Conversions.Interpreters
{
    public abstract class FirmwareInterpreter : IFirmwareInterpreter
    {
        public List<string> Models { get; } = new List<string>();

        protected FirmwareInterpreter(string name) => Name = name;

        public string Name { get; }

        public abstract FirmwareMetadata GetMetadata(string fileName, List<byte> firmwareBytes);

        public abstract bool ValidateVersion(string rawVersionString);

        public abstract int CompareVersions(string deviceStateVersion, string firmwareFileVersion);
    }
}
