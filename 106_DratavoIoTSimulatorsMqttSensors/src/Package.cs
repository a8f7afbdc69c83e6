/*
 * Holds a file type and a free-form type name for a package.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;

namespace Dratavo.IoT.Simulators.Mqtt.Sensors;

public class Package
{
    public FileType File { get; set; }
    public string Type { get; set; }
}
