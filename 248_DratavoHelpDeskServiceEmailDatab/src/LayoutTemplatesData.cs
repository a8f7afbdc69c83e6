namespace Dratavo.HelpDesk.Service.Email.Database.Interface
{
	using System.Xml.XPath;
	using System.Data.SqlClient;
	using System.CodeDom.Compiler;

	/// <summary>
	///		Represents a record of the 'LayoutTemplates' table.
	/// </summary>
	[GeneratedCode("NG Code Generator", "1.0")]
	public class LayoutTemplatesData
	{
		public int Id { get; set; }

		public string Name { get; set; }

		public string Body { get; set; }
	}
}
