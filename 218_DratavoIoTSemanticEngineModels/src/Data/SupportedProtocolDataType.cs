/*
 * Protocol entry whose ToString shows the name, followed by the trimmed label in parentheses when
 * the label is not blank.
 */
namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public sealed class SupportedProtocolDataType
    {
        public string Name { get; set; } = "?";

        public string Label { get; set; }

        public string ProtocolInternalId { get; set; } = string.Empty;

        public int ProtocolId { get; set; }

        public string NameAndLabel
        {
            get
            {
                // Example: Name "A" with Label " B " gives "A (B)". A null, empty or
                // whitespace-only label gives just "A".
                if (!string.IsNullOrWhiteSpace(this.Label))
                {
                    return $"{this.Name} ({this.Label.Trim()})";
                }

                return this.Name;
            }
        }

        public override string ToString()
        {
            return this.NameAndLabel;
        }
    }
}
