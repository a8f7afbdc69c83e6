namespace Dratavo.Connect.SemanticEngine.Conversions
{
    /// <summary>
    /// Interface for the conversion engine
    /// </summary>
    public interface IConversionEngine
    {
        /// <summary>
        /// Method to load a directory of convert scripts
        /// </summary>
        /// <param name="directory">Directory Path</param>
        /// <returns>True/False if at least one Converter is/isn't loaded</returns>
        public bool LoadConverters(string directory);

        /// <summary>
        /// Method to load a single converter script based on its file path
        /// </summary>
        /// <param name="file">File Path</param>
        /// <returns>True/False if the Converter is/isn't loaded</returns>
        public bool LoadConverter(string file);

        /// <summary>
        /// Method to the an <see cref="IConverter"/> loaded in the engine
        /// based on its name
        /// </summary>
        /// <param name="name">Converter Name</param>
        /// <param name="converter">(OUT) Converter</param>
        /// <returns>True/False if the Converter is/isn't returned</returns>
        public bool TryGetConverter(string name, out IConverter? converter);

        /// <summary>
        /// Method to execute an <see cref="IConverter"/> as a function
        /// provided an array of arguments
        /// </summary>
        /// <param name="converter">Converter</param>
        /// <param name="args">Arguments</param>
        /// <returns>Return Value of Function Call</returns>
        public string? ExecuteFunction(IConverter converter, string[] args);
    }
}
