/*
 * Known macros as a dictionary keyed by string and as a read-only list, plus lookup by macro id.
 */
using Dratavo.IoT.ManagementServer.Services.Macros.MacroTypes;

namespace Dratavo.IoT.ManagementServer.Services.Macros;

public interface IMacrosCollection
{
    Dictionary<string, Macro> KnownMacros { get; }

    IReadOnlyList<Macro> KnownMacrosList { get; }

    Macro GetMacroById(string macroId);
}
