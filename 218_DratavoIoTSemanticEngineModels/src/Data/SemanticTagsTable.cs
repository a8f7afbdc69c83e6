/*
 * Flattens semantic tag definitions into a lookup from each listed value to the tag of its
 * definition.
 */
using System;
using System.Collections.Generic;
using Dratavo.IoT.Common.Definitions.DataTypes;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public class SemanticTagsTable
    {
        public Dictionary<String, SemanticTag> Tags;

        public SemanticTagsTable(SemanticTags tags)
        {
            Tags = new Dictionary<string, SemanticTag>();

            foreach (var enumdef in tags.Items)
            {
                foreach (var item in enumdef.Value)
                {
                    // Dictionary.Add throws ArgumentException when the same value appears twice,
                    // even if the two entries carry different tags.
                    Tags.Add(item, enumdef.semanticTag);
                }
            }
        }
    }
}
