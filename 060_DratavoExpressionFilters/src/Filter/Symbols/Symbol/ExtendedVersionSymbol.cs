namespace Dratavo.ExpressionFilters.Filter.Symbols.Symbol
{
    /// <summary>
    /// A symbol that represents a product version resource.
    /// </summary>
    public sealed class ExtendedVersionSymbol : Symbol
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedVersionSymbol"/> type.
        /// <see cref="SymbolTypes.ExtendedVersion"/>.
        /// </summary>
        /// <param name="name"> The name of the symbol. </param>
        public ExtendedVersionSymbol(string name)
            : base(name, SymbolTypes.ExtendedVersion)
        {
            // Nothing to do.
        }
    }
}
