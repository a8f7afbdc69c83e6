/*
 * Pairs a file description with a package type string.
 */
using Dratavo.Connect.Common.Definitions.DataTypes;

namespace Dratavo.Connect.Simulators.Mqtt.Sensors
{
    public class Package
    {
        public FileType File { get; set; }

        public string Type { get; set; }
    }
}
