namespace Dratavo.HelpDesk.Service.Email.Database.Interface
{
	using System;
	using System.Xml.XPath;
	using System.Data.SqlClient;
	using System.CodeDom.Compiler;

	/// <summary>
	///		Flags for ignoring columns when performing an update on 'MasterTemplatesData'.
	/// </summary>
	[GeneratedCode("NG Code Generator", "1.0")]
	[Flags]
	public enum MasterTemplatesDataColumns : long
	{
		/// <summary>
		///		Includes all fields during an update.
		/// </summary>
		All = -1,

		/// <summary>
		///		Ignores no fields during an update.
		/// </summary>
		None = 0,

		/// <summary>
		///		Flag for the 'Id' field.
		/// </summary>
		Id = 1 << 0,

		/// <summary>
		///		Flag for the 'Name' field.
		/// </summary>
		Name = 1 << 1,

		/// <summary>
		///		Flag for the 'Body' field.
		/// </summary>
		Body = 1 << 2,
	}
}
