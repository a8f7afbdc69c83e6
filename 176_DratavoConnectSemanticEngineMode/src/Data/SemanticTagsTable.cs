/*
 * Indexes semantic tags by value, so each enumeration value maps to the tag of the enumeration it
 * belongs to.
 */
using Dratavo.Connect.Common.Definitions.DataTypes;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    public class SemanticTagsTable
    {
        public Dictionary<string, SemanticTag> Tags;

        public SemanticTagsTable(SemanticTags tags)
        {
            Tags = new Dictionary<string, SemanticTag>();
            
            foreach (var enumeration in tags.Items)
            {
                foreach (var value in enumeration.Value)
                {
                    // Add throws ArgumentException if a value appears twice, even under different
                    // tags.
                    Tags.Add(value, enumeration.semanticTag);
                }
            }
        }
    }
}
