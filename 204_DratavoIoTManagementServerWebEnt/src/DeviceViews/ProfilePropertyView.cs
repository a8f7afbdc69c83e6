/*
 * Flattens a ProfileProperty and its type description into one JSON view for clients. The
 * constructor reads the property's type field by field through null-conditional access and wraps
 * range and enum values in their own views. It also converts each detail into a
 * ProfilePropertyDetailView and parses the display precision from text. GetSemanticType maps the
 * parser's data point semantic type onto the view's SemanticType, falling back to Default.
 */
using Newtonsoft.Json;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.SemanticEngine.Parser;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using DataPointSemanticType = Dratavo.IoT.SemanticEngine.Parser.DataPointSemanticType;

namespace Dratavo.IoT.ManagementServer.WebEntities.DeviceViews
{
    public class ProfilePropertyView
    {
        public ProfilePropertyView()
        {
        }

        /// <summary>
        /// Expects property.PropertyDetails to be non-null, since its Values are enumerated without
        /// a check; a null property throws on the first read.
        /// </summary>
        public ProfilePropertyView(ProfileProperty property)
        {
            Id = property.Id;
            // Name is taken from LongName, not from property.Name.
            Name = property.LongName;
            // When property.Type is null, Type keeps its enum default and every type-derived field
            // below becomes null through the ?. operator.
            if (property.Type != null)
            {
                Type = property.Type.Type;
            }
            IsInherited = property.IsInherited;
            HasConversion = property.HasConversion;
            UnitOfMeasure = property.Type?.UnitOfMeasure;
            PreferredMetricUnits = property.Type?.PreferredMetricUnits;
            PreferredImperialUnits = property.Type?.PreferredImperialUnits;
            MaxStringLength = property.Type?.MaxStringLength;
            StepSize = property.Type?.StepSize;
            // A view is built only when the source values exist, so Range and Enum stay null for
            // properties without those constraints.
            Range = property.Type?.RangeValues == null ? null : new RangeView(property.Type.RangeValues);
            Enum = property.Type?.EnumValues == null ? null : new EnumView(property.Type.EnumValues);
            IsActionAbstract = property.IsActionAbstract;
            Overrides = property.Overrides;
            // Converted through GetSemanticType rather than copied, because the source and the
            // view use different enum types.
            SemanticType = GetSemanticType(property.SemanticType);
            StepSize = property.Type?.StepSize;
            IsAnnotation = property.IsAnnotation;
            DefaultValue = property.Type?.DefaultValue;
            // A fresh list is built on every construction, and the detail order follows the
            // enumeration order of PropertyDetails.Values.
            Details = new List<ProfilePropertyDetailView>();
            foreach (var profilePropertyDetail in property.PropertyDetails.Values)
            {
                Details.Add(new ProfilePropertyDetailView(profilePropertyDetail));
            }
            // Missing or whitespace precision text leaves DisplayPrecision null. Otherwise the
            // text is parsed with the current culture. TryParse writes 0 to its out value on
            // failure, so unparsable text such as abc yields 0, while on a culture using a dot
            // separator 0.01 yields 0.01.
            if (!string.IsNullOrWhiteSpace(property.Type?.DisplayPrecision))
            {
                double.TryParse(property.Type?.DisplayPrecision, out var value);
                DisplayPrecision = value;
            }
        }

        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("isInherited")]
        [JsonPropertyName("isInherited")]
        public bool IsInherited { get; set; }

        [JsonProperty("hasConversion")]
        [JsonPropertyName("hasConversion")]
        public bool HasConversion { get; set; }

        [JsonProperty("type")]
        [JsonPropertyName("type")]
        public PropertyType Type { get; set; }

        [JsonProperty("unitOfMeasure")]
        [JsonPropertyName("unitOfMeasure")]
        public string UnitOfMeasure { get; set; }

        [JsonProperty("preferredMetricUnits")]
        [JsonPropertyName("preferredMetricUnits")]
        public string PreferredMetricUnits { get; set; }

        [JsonProperty("preferredImperialUnits")]
        [JsonPropertyName("preferredImperialUnits")]
        public string PreferredImperialUnits { get; set; }

        [JsonProperty("maxStringLength")]
        [JsonPropertyName("maxStringLength")]
        public uint? MaxStringLength { get; set; }

        [JsonProperty("stepSize")]
        [JsonPropertyName("stepSize")]
        public double? StepSize { get; set; }

        /// <summary>
        /// Null when the type gives no precision text; the constructor shows how the text is turned
        /// into a number.
        /// </summary>
        [JsonProperty("displayPrecision")]
        [JsonPropertyName("displayPrecision")]
        public double? DisplayPrecision { get; set; }

        [JsonProperty("enum")]
        [JsonPropertyName("enum")]
        public EnumView Enum { get; set; }

        [JsonProperty("range")]
        [JsonPropertyName("range")]
        public RangeView Range { get; set; }

        [JsonProperty("isActionAbstract")]
        [JsonPropertyName("isActionAbstract")]
        public bool IsActionAbstract { get; set; }

        [JsonProperty("overrides")]
        [JsonPropertyName("overrides")]
        public List<string> Overrides { get; set; }

        [JsonProperty("semanticType")]
        [JsonPropertyName("semanticType")]
        public SemanticType SemanticType { get; set; }

        [JsonProperty("isAnnotation")]
        [JsonPropertyName("isAnnotation")]
        public bool IsAnnotation { get; set; }

        [JsonProperty("defaultValue")]
        [JsonPropertyName("defaultValue")]
        public string DefaultValue { get; set; }

        [JsonProperty("details")]
        [JsonPropertyName("details")]
        public List<ProfilePropertyDetailView> Details { get; set; }

        /// <summary>
        /// Maps eight named DataPointSemanticType values to their SemanticType counterparts; for
        /// example, ipv4 gives IPv4 and fqdn gives FQDN. Any value not listed returns
        /// SemanticType.Default. It is static, so it can be used without building a view.
        /// </summary>
        public static SemanticType GetSemanticType(DataPointSemanticType semanticType)
        {
            switch (semanticType)
            {
                case DataPointSemanticType.fqdn:
                    return SemanticType.FQDN;
                case DataPointSemanticType.ipv4:
                    return SemanticType.IPv4;
                case DataPointSemanticType.ipv6:
                    return SemanticType.IPv6;
                case DataPointSemanticType.macaddress:
                    return SemanticType.macaddress;
                case DataPointSemanticType.serialnumber:
                    return SemanticType.serialnumber;
                case DataPointSemanticType.modelId:
                    return SemanticType.modelId;
                case DataPointSemanticType.manufacturer:
                    return SemanticType.manufacturer;
                case DataPointSemanticType.firmwareVersion:
                    return SemanticType.firmwareVersion;
                default:
                    return SemanticType.Default;
            }
        }
    }
}
