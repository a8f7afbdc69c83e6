/*
 * Describes an enumeration symbol that maps names to Int64 values. ToValue accepts either a name,
 * matched without regard to case, or a decimal number that is one of the mapped values, and throws
 * FilterException for anything else.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

using Dratavo.ExpressionFilters.Exception;

namespace Dratavo.ExpressionFilters.Filter.Symbols.Symbol
{
    /// <summary>
    /// Enumeration symbol.
    /// </summary>
    public sealed class EnumSymbol : Symbol
    {
        private readonly ImmutableDictionary<String, Int64> _enumerationMap;
        /// <summary>
        /// This holds every mapped number, so a numeric input can be checked with a single lookup
        /// in the set.
        /// </summary>
        private readonly ImmutableHashSet<Int64> _valueMap;

        public EnumSymbol(String name, IReadOnlyDictionary<String, Int64> enumerationMap) : base(name, SymbolTypes.Enum)
        {
            if (enumerationMap == null)
            {
                throw new ArgumentNullException(nameof(enumerationMap));
            }

            // The map is copied into an immutable dictionary that ignores case, so later changes
            // to the caller's dictionary have no effect.
            _enumerationMap = enumerationMap.ToImmutableDictionary(StringComparer.OrdinalIgnoreCase);
            _valueMap = _enumerationMap.Values.ToImmutableHashSet();
        }

        public Int64 ToValue(String enumeration)
        {
            if (String.IsNullOrWhiteSpace(enumeration))
            {
                throw new ArgumentException($"Enumeration value can not be null or empty.", nameof(enumeration));
            }

            // The name lookup is tried before parsing, so a name that happens to look like a
            // number resolves through the map.
            if (_enumerationMap.TryGetValue(enumeration, out var foundEnumerationValue))
            {
                return foundEnumerationValue;
            }

            // With the map {Red: 1, Blue: 2}, "red" gives 1 through the name lookup, "2" gives 2
            // here, and "3" falls through to the exception.
            if (Int64.TryParse(enumeration, out var foundValue) && _valueMap.Contains(foundValue))
            {
                return foundValue;
            }

            throw new FilterException($"Enumeration value of '{enumeration}' is not found in the symbol '{Name}'.");
        }
    }
}
