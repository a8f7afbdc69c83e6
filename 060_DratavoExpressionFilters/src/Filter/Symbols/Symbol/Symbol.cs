using System;

namespace Dratavo.ExpressionFilters.Filter.Symbols.Symbol
{
    /// <summary>
    /// Base abstract class for symbols.
    /// </summary>
    public abstract class Symbol
    {
        /// <summary>
        /// Initializes an instance of a symbol.
        /// </summary>
        /// <param name="name">Name of the symbol.</param>
        /// <param name="type">Type of the symbol.</param>
        protected Symbol(String name, SymbolTypes type)
        {
            // A whitespace-only name is rejected, because the symbol table keys its entries by
            // this name.
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Symbol name must be specified.", nameof(name));
            }

            // The "_" member and values outside the enum are both rejected, so Type always holds a
            // defined, non-placeholder member.
            if (type == SymbolTypes.Unknown || !Enum.IsDefined(typeof(SymbolTypes), type))
            {
                throw new ArgumentException($"Symbol type '{type}' is not defined. ", nameof(name));
            }

            Name = name;
            Type = type;
        }

        /// <summary>
        /// Name of the symbol.
        /// </summary>
        public String Name { get; }

        /// <summary>
        /// Type of the symbol.
        /// </summary>
        public SymbolTypes Type { get; }
    }
}
