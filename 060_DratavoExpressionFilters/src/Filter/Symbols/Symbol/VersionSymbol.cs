using System;

namespace Dratavo.ExpressionFilters.Filter.Symbols.Symbol
{
    /// <summary>
    /// Version symbol
    /// </summary>
    public sealed class VersionSymbol : Symbol
    {
        /// <summary>
        /// When no version type is given, VersionTypes.Strict is used.
        /// </summary>
        public VersionSymbol(String name, VersionTypes versionTypes = VersionTypes.Strict) : base(
            name,
            SymbolTypes.Version)
        {
            VersionTypes = versionTypes;
        }

        /// <summary>
        /// Type of version symbol.
        /// </summary>
        public VersionTypes VersionTypes { get; }
    }
}
