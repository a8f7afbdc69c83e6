namespace Dratavo.NetStandard.PowerShell
{
    /// <summary>
    /// Provides an interface for a command line builder to an output in the style of a command line syntax.
    /// </summary>
    public interface ICommandLineBuilder
    {
        /// <summary>
        /// Adds a flag only.
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>Return instance.</returns>
        ICommandLineBuilder AddFlag(string name);

        /// <summary>
        /// Adds a flag with value argument.
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="value">Value</param>
        /// <returns>Return instance.</returns>
        ICommandLineBuilder Add<T>(string name, T value);
    }
}
