/*
 * Holds a point in time given either as an exact DateTime or as a named macro with string
 * arguments; each constructor sets only its own properties.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;

namespace Dratavo.ExpressionFilters.Core.Timestamp
{
    public sealed class Timestamp
    {
        public Timestamp(DateTime exact)
        {
            Exact = exact;
        }

        public Timestamp(string macro, string[] arguments)
        {
            if (string.IsNullOrWhiteSpace(macro))
            {
                throw new ArgumentException("Macro must be specified.", nameof(macro));
            }
            Macro = macro;
            // A null arguments array becomes an empty immutable array; with the DateTime
            // constructor, Arguments stays a default ImmutableArray.
            Arguments = arguments != null
                ? arguments.ToImmutableArray()
                : ImmutableCollectionsMarshal.AsImmutableArray(Array.Empty<string>());
        }

        public DateTime? Exact { get; }
        public string? Macro { get; }
        public ImmutableArray<string> Arguments { get; }
    }
}
