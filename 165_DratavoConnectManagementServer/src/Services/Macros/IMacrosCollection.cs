using Dratavo.Connect.ManagementServer.Services.Macros.MacroTypes;

namespace Dratavo.Connect.ManagementServer.Services.Macros;

/// <summary>
/// A collection of predefined macros
/// </summary>
public interface IMacrosCollection
{
    /// <summary>
    /// A dictionary of macro symbols and macro expressions
    /// </summary>
    Dictionary<string, Macro> KnownMacros { get; }

    /// <summary>
    /// A readonly list of known macros
    /// </summary>
    IReadOnlyList<Macro> KnownMacrosList { get; }

    /// <summary>
    /// Get a macro object by id.
    /// </summary>
    /// <param name="macroId">Id of the macro to find</param>
    /// <returns>Existing macro</returns>
    /// <exception cref="System.Collections.Generic.KeyNotFoundException">Thrown when a macro with the specified id isn't found</exception>
    Macro GetMacroById(string macroId);
}
