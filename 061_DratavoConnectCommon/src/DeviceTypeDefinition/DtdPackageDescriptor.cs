/*
 * Describes an imported device-type-definition package by its import time and version, serialized
 * as importAt and version, and lists the package folder names and the placeholder version used
 * when none is known.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.DeviceTypeDefinition
{
    public class DtdPackageDescriptor
    {
        public static readonly string[] DtdFolders = new[]
{
            "Canvases", "CertifiedDevices", "DeviceImages", "DeviceViews", "SemanticModels", "PropertyRendererDefinitions", "ProtocolDefinitions", "Translations", "SemanticConverters", "SemanticInterpreters"
        };

        public static readonly string UnknownDtdVersion = "Unknown";

        [JsonPropertyName("importAt")]
        public DateTimeOffset ImportAt
        {
            get; set;
        }

        [JsonPropertyName("version")]
        public string Version
        {
            get; set;
        }
    }
}
