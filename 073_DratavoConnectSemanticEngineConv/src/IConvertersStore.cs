namespace Dratavo.Connect.SemanticEngine.Conversions
{
    /// <summary>
    /// Interface representing the converter store
    /// </summary>
    public interface IConvertersStore : IScriptsStore<IConverter>
    {
        /// <summary>
        /// Method to get a <see cref="IConverter"/> from its name
        /// </summary>
        /// <param name="name">Converter Name</param>
        /// <param name="converter">(OUT) Converter</param>
        /// <returns>True/False if the Converter is/isn't returned</returns>
        public bool TryGetConverter(string name, out IConverter? converter);
    }
}
