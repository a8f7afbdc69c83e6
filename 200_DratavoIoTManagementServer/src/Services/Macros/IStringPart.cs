using Dratavo.IoT.ManagementServer.Services.Macros.MacroTypes;

namespace Dratavo.IoT.ManagementServer.Services.Macros;

/// <summary>
/// Part of the string in which macros are searched.
/// The string will be split into multiple parts. The text parts are not included and only the macro parts are.
/// </summary> 
public interface IStringPart
{
    /// <summary>
    /// The macro this part refers to.
    /// </summary>
    Macro Macro { get; }
    /// <summary>
    /// How the macro is used at this position in the string.
    /// </summary>
    MacroUseCase UseCase { get; }
}
