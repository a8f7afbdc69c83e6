/*
 * Base for every model data type. The protected constructor copies the display and unit fields
 * from the parser type and turns its string limits into numbers, using defaults or null when
 * parsing fails. The parameterless constructor is used only for JSON, so those fields stay unset
 * there.
 */
using System.Globalization;
using System.Text.Json.Serialization;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public abstract class DataType : IDataType
    {
        [JsonConstructor]
        public DataType()
        {
            // for JSON deserialization
        }

        protected DataType(Parser.DataType type)
        {
            Name = type.name;
            UnitOfMeasure = type.unitOfMeasure;
            DisplayPrecision = type.displayPrecision;
            PreferredMetricUnits = type.metricUnit;
            PreferredImperialUnits = type.imperialUnit;
            // A value that does not parse as an unsigned integer falls back to 1000. For example
            // "250" gives 250, while null, "abc" or "-5" give 1000, so this property is never null
            // when built from a parser type.
            MaxStringLength = (uint?)(uint.TryParse(type.maxStringLength, out var maxLength) ? maxLength : DefaultMaxStringLength);
            MaxFileSizeKb = DetermineMaxFileSize(type);
            // The step size is parsed with the invariant culture and allows a thousands separator,
            // so "1,000.5" gives 1000.5. Unparsable or missing text gives null, not a default.
            StepSize = double.TryParse(type.stepSize, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var size) ? size : null;
        }

        public string Name { get; }

        public string UnitOfMeasure { get; }

        public string DisplayPrecision { get; }

        public string PreferredMetricUnits { get; }

        public string PreferredImperialUnits { get; }

        public uint? MaxStringLength { get; }

        public uint? MaxFileSizeKb { get; }

        public double? StepSize { get; }

        private const uint DefaultMaxStringLength = 1000;
        private const uint DefaultMaxFileSizeInKb = 500;

        private uint? DetermineMaxFileSize(Parser.DataType type)
        {
            // The pattern also matches when type or its SimpleType is null, so only a simple File
            // type gets a file size limit. When the text does not parse, the limit falls back to
            // 500 KB.
            if (type is not { SimpleType.type: PropertyType.File })
            {
                return null;
            }
            
            return (uint?)(uint.TryParse(type.maxFileSizeKb, out var maxFileSizeKb) ? maxFileSizeKb : DefaultMaxFileSizeInKb);
        }
    }
}
