using System;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
	[System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
	public partial class NoteActivityData : IActivityTypeData
	{
		// Primary Key(s)

		public Int32 ActivityId { get; set; }


		// Columns

		public Boolean IsPrivate { get; set; }
		public String NoteText { get; set; }
	}
}
