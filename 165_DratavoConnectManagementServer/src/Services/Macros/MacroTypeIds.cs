using System;

namespace Dratavo.Connect.ManagementServer.Services.Macros; 

/// <summary>
/// The enum contains all macro macroTypeIds.
/// </summary>
/// <remarks> Do not remove as this might cause exceptions when working with existing macros</remarks>
[Flags]
public enum MacroTypeIds
{
	/// <summary>
	/// None macro type.
	/// </summary>
	None = 0b_0000,

	/// <summary>
	/// Unique macro type macroTypeIds.
	/// </summary>
	Unique = 0b_0001,

	/// <summary>
	/// Device Property macro type macroTypeIds.
	/// </summary>
	DeviceProperty = 0b_0010,

	/// <summary>
	/// Device Special macro type macroTypeIds.
	/// </summary>
	DeviceSpecial = 0b_0100,

	/// <summary>
	/// Counter macro type macroTypeIds.
	/// </summary>
	Counter = 0b_1000
}
