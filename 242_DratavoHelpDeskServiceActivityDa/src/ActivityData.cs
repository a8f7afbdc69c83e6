using System.CodeDom.Compiler;
using System;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
	[GeneratedCode("NG Code Generator", "1.0")]
	public class ActivityData
	{
		public DateTime CreationDate { get; set; }
		public int ActivityId { get; set; }
		public Int32? CreationUserId { get; set; }
		public Int32? ParentActivityId { get; set; }
		public String ActivityType { get; set; }
		public String CreationUser { get; set; }
	}
}
