/*
 * Turns a parsed Quill delta into an HTML string. Ops are rendered from last to first, and each
 * op's HTML is prepended to the builder. All ops share one HtmlContext that records the list,
 * indent and header still open.
 */
using Newtonsoft.Json;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace QuillJS.Delta.Net
{        
    [DataContract]	
	public class DeltaFormat
	{
        /// <summary>
        /// Null when the JSON has no "ops" key; ComposeHtml then throws from Reverse.
        /// </summary>
        [DataMember(Name = "ops")]
        public System.Collections.Generic.IEnumerable<Operation> Ops { get; set; }

		public string ComposeHtml()
		{	
			var context = new HtmlContext();
			var reverseOps = Ops.Reverse();
			var htmlBuilder = reverseOps.Aggregate(
				new StringBuilder(),
				(output, op) => output.Insert(0, op.ToHtml(context)));

            // After the first op is processed, any block still open gets its opening tags
            // prepended in this order: the list and item, then the blockquotes, then the header,
            // which ends up outermost.
            if (context.IsInList())
			{											
				htmlBuilder.Insert(0, HtmlContext.ExitListItem(new StringBuilder()));
				htmlBuilder.Insert(0, context.ExitList(new StringBuilder()));
			}
			
			if (context.IsIndented())
			{
				for (var i = 0; i < context.Indent; i++)
				{
					htmlBuilder.Insert(0, HtmlContext.ExitIndent(new StringBuilder()));
				}
			}

			if (context.IsHeader())
			{
				htmlBuilder.Insert(0, HtmlContext.ExitHeader(new StringBuilder(), context.Header));
			}

			return htmlBuilder.ToString();
		}
	}
}
