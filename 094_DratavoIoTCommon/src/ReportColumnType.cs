namespace Dratavo.IoT.Common;

/// <summary>
/// Describes possible types of report columns.
/// </summary>
public enum ReportColumnType
{
	/// <summary>
	/// Column with string type value.
	/// </summary>
	String = 0,

	/// <summary>
	/// Column with <see cref="DateTime"/> type value.
	/// </summary>
	DateTime = 1,

	/// <summary>
	/// Column with numeric type value.
	/// </summary>
	Numeric = 2
}
