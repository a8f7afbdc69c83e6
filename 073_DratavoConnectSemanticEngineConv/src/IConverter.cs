namespace Dratavo.Connect.SemanticEngine.Conversions
{
    /// <summary>
    /// Interface representing a loaded Converter
    /// </summary>
    public interface IConverter
    {
        /// <summary>
        /// Name of the loaded Converter
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Method to execute a call to the converter
        /// </summary>
        /// <param name="args">Variable Number of Arguments</param>
        /// <returns>Return Value</returns>
        public object? Execute(params string[] args);
    }
}
