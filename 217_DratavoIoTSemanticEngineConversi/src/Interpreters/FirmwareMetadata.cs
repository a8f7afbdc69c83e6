/*
 * Immutable pair of a version string and the model names it applies to. The models collection is
 * kept as passed, not copied.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.SemanticEngine.Conversions.Interpreters
{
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
}
