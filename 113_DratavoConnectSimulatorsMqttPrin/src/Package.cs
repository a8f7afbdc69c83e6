/*
 * Pairs a FileType value with a free-form type string; neither property has an initializer.
 */
using Dratavo.Connect.Common.Definitions.DataTypes;

namespace Dratavo.Connect.Simulators.Mqtt.Printers;

public class Package {
    public FileType File {
        get;
        set;
    }

    public string Type {
        get;
        set;
    }
}
