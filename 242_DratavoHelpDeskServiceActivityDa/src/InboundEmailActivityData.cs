using System;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
	[System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
	public partial class InboundEmailActivityData : IActivityTypeData
	{
		// Primary Key(s)

		public Int32 ActivityId { get; set; }


		// Columns

		public Boolean IsHtml { get; set; }
		public String Status { get; set; }
		public String Sender { get; set; }
		public String Subject { get; set; }
		public String Body { get; set; }
	}
}
