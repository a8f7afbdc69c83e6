using Dratavo.Connect.ManagementServer.Services.Macros.MacroTypes;

namespace Dratavo.Connect.ManagementServer.Services.Macros;

/// <summary>
/// One consecutive part of a string analyzed for macros, pairing the macro found with the way it is
/// used there.
/// </summary>
public interface IStringPart
{
	/// <summary>
	/// Returns string <see cref="Macro"/>
	/// </summary>
	Macro Macro { get; }

	/// <summary>
	/// Returns string <see cref="UseCase"/>
	/// </summary>
	MacroUseCase UseCase { get; }
}
