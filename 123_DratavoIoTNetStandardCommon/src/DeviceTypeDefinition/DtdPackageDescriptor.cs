/*
 * Holds a package descriptor serialized to JSON under the keys importAt and version, plus a fixed
 * list of package folder names and a sentinel string for an unknown version.
 */
using System;
using Newtonsoft.Json;

namespace Dratavo.IoT.NetStandardCommon.DeviceTypeDefinition
{
    public class DtdPackageDescriptor
    {
        public static readonly string[] DtdFolders = { "Canvases", "CertifiedDevices", "DeviceImages", "DeviceViews", "SemanticModels", "PropertyRendererDefinitions", "ProtocolDefinitions", "Translations", "SemanticConverters" };

        public static readonly string UnknownDtdVersion = "Unknown";

        [JsonProperty("importAt")]
        public DateTimeOffset ImportAt { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
