/*
 * Renders a Quill text insert to HTML, along with the block structure around it, through the
 * shared HtmlContext. The list, indent and header attributes sit on the newline op that ends a
 * line, and the delta is rendered from its last op backwards. Each block is therefore first met at
 * its closing side, and its opening side comes later, at the previous line's newline. ToHtml
 * collects the block tags in a postfix that follows the op's formatted text, then writes the
 * updated state back to the context for the op before it.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;

namespace QuillJS.Delta.Net
{    
    [DataContract]
    public class InsertOperation : Operation
    {
		private Attributes _attributes;		
		
		[DataMember(Name = "insert")]
        public string Insert { get; set; }
		
		[DataMember(Name = "attributes")]
		public Attributes Attributes {
			get
			{
				if (_attributes == null) { _attributes = new Attributes(); }
				return _attributes;
			}
			set
			{
				_attributes = value;
			}
		}

        /// <summary>
        /// The output is the formatted insert text followed by the postfix of block tags; a null
        /// context throws ArgumentNullException.
        /// </summary>
        public override StringBuilder ToHtml(HtmlContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // The helpers decide from the context as the following op left it, so new state goes
            // into these locals and is copied back only at the end.
            var newListContext = context.List;
            var newIndentContext = context.Indent;
            var newHeaderContext = context.Header;            

            var postfixBuilder = new StringBuilder();

            // The order of these calls sets the tag order inside the postfix: the current header's
            // closer, the blockquotes, the following header's opener, the list tags, and then any
            // text after the last newline. Reordering them changes the nesting.
            EnterHeader(postfixBuilder, ref newHeaderContext);

            ProcessIndents(context, postfixBuilder, ref newIndentContext);

            ExitHeader(context, postfixBuilder);

            ProcessLists(context, postfixBuilder, ref newListContext);

            // When this op's newline comes just before a list, indent or header run, the text
            // after its last newline belongs inside that block, so it is moved into the postfix
            // after the openers.
            if (IsLastItemInList(context) || IsLastIndentedItem(context) || IsLastHeaderItem(context))
            {
                Insert = SplitOnNewline(context, postfixBuilder, ref newHeaderContext);
            }

            context.List = newListContext;
            context.Indent = newIndentContext;
            context.Header = newHeaderContext;

            // Formatting runs after SplitOnNewline and ProcessNewlineInserts, which may have
            // shortened Insert.
            var htmlBuilder = FormatInsertText();
            htmlBuilder.Append(postfixBuilder);

            return htmlBuilder;
        }

        /// <summary>
        /// Handles the list tags for one op. An op with a list attribute ends a list item, so it
        /// writes "&lt;/li&gt;", and it closes nested lists when its indent is deeper than the
        /// context's. A new list type writes that list's closing tag. At a list's start, meaning a
        /// different list type or a plain newline while in a list, the opener for the context's
        /// list is written, followed by an "&lt;li&gt;".
        /// </summary>
        private void ProcessLists(HtmlContext context, StringBuilder postfix, ref ListType newListContext)
        {            
			var isList = Attributes.List != null;
            var isNewListType = IsNewList(context);
            var isLastListItem = IsLastItemInList(context);
            var isInList = context.IsInList();
            // isLastOfList means the context's list run begins here; isListItem means an "<li>"
            // opener is due.
            var isLastOfList = isInList && isNewListType || isLastListItem;
            var isListItem = isList && isInList || isLastListItem;

            var isNewIndent = IsNewIndent(context);
            var isLastIndentedItem = IsLastIndentedItem(context);
            var isIndentedItem = context.IsIndented() && isNewIndent || isLastIndentedItem;
            // delta is how many levels deeper this op sits than the context; for example, indent 2
            // in an unindented context gives 2. A new list type counts from zero instead.
            var delta = Attributes.Indent ?? 0;
            if (!isNewListType) {				
                delta = (Attributes.Indent ?? 0) - (context.Indent ?? 0);
			}

            if (isList)
            { 
                HtmlContext.EnterListItem(postfix);
                ProcessNewlineInserts(postfix);
                // Each extra level closes one nested list of this op's type.
                if (Attributes.Indent != null && delta > 0)
                {
                    for (int i = 0; i < delta; i++)
                    {
                        HtmlContext.EnterList(postfix, Attributes.List.Value);
                    }
                }

            }
            if (isNewListType)
            {
                HtmlContext.EnterList(postfix, Attributes.List.Value);
                newListContext = Attributes.List.Value;
            }
            // Unless a new list type replaced it above, no list stays open for earlier ops.
            if (isLastOfList)
            {
                context.ExitList(postfix);
                if (context.List == newListContext)
                {
                    newListContext = ListType.None;
                }
            }
            if (isListItem)
            {
                if (context.IsIndented())
                {
                    var exitedList = 0;
                    var listsToExit = 0;
                    // When the list starts here, one more opener is written for the level below.
                    // Otherwise, if the indent drops, one opener is written for each lost level.
                    // For example, a newline with no indent after an ordered list at indent 2
                    // gives delta -2, so openers for depth 1 (type="a") and depth 2 (type="i") are
                    // appended.
                    if (isLastOfList)
                    {
                        context.ExitList(postfix, delta - 1 - exitedList);
                        exitedList++;
                    } 
                    else if (isIndentedItem)
                    {						
                        listsToExit = 0 - delta;
                    }

                    while (exitedList < listsToExit)
                    {
                        context.ExitList(postfix, listsToExit - 1 - exitedList);
                        exitedList++;
                    }
                }
                HtmlContext.ExitListItem(postfix);
            }
        }

        /// <summary>
        /// Handles the blockquote tags. A new indent level records itself, and on a non-list line
        /// it appends that many "&lt;/blockquote&gt;". At the start of the context's indent run,
        /// the "&lt;blockquote&gt;" openers are appended unless a list is open; in that case
        /// ProcessLists covers the depth with nested lists.
        /// </summary>
        private void ProcessIndents(HtmlContext context, StringBuilder postfix, ref int? newIndentContext)
        {
            var contextIsIndented = context.IsIndented();
            var isLastIndentedItem = IsLastIndentedItem(context);
            var isNewIndent = IsNewIndent(context);
            var isLastOfIndent = contextIsIndented && isNewIndent || isLastIndentedItem;
			// True only when this op has no list attribute, or has None.
			var hasListType = Attributes.List == null || Attributes.List == ListType.None;

			if (isNewIndent)
            {
                newIndentContext = Attributes.Indent.Value;
                if (hasListType)
                {
                    for (int i = 0; i < newIndentContext; i++)
                    {
                        HtmlContext.EnterIndent(postfix);                
                    }
                }
            }
            if (isLastOfIndent)
            {
                // Clears the indent only if no new indent replaced it above.
                if (context.Indent == newIndentContext)
                {
                    newIndentContext = null;
                }
                if (!context.IsInList())
                {
                    // A null context Indent makes the comparison false, so no openers are written.
                    for (int i = 0; i < context.Indent; i++)
                    {
                        HtmlContext.ExitIndent(postfix);
                    }
                }

            }
        }

        /// <summary>
        /// A header attribute on a non-list line becomes the new header and writes its closing tag.
        /// </summary>
        private void EnterHeader(StringBuilder postfix, ref HeaderType newHeaderContext)
        {            
			var hasListType = Attributes.List == null || Attributes.List == ListType.None;

			if (hasListType)
            {
                if (Attributes.Header != null)
                {
                    newHeaderContext = Attributes.Header.Value;
                    HtmlContext.EnterHeader(postfix, newHeaderContext);
                }
            }
        }

        /// <summary>
        /// When the following line is also a header, its opener is written here, after this
        /// header's closer, so each line gets its own element.
        /// </summary>
        private void ExitHeader(HtmlContext context, StringBuilder postfix)
        {
            if (context.IsHeader())
            {
                if (Attributes.Header != null && !context.IsInList())
                {
                    HtmlContext.ExitHeader(postfix, context.Header);
                }
            }
        }

        /// <summary>
        /// Encodes the text, then wraps it from the inside out: font size, then a styled span, then
        /// a link. A bold, large, linked text gives &lt;a href="..."&gt;&lt;span
        /// style="font-weight: bold;"&gt;&lt;font
        /// size="4"&gt;text&lt;/font&gt;&lt;/span&gt;&lt;/a&gt;.
        /// </summary>
        private StringBuilder FormatInsertText()
        {
			var result = new StringBuilder(WebUtility.HtmlEncode(this.Insert));
            var html = new StringBuilder();						            
            
            // Whitespace and linebreaks are formatted after encoding, so the markup they insert is
            // not itself encoded.
            result = FormatWhitespace(result);
            result = FormatLinebreaks(result);

            if (Attributes.Bold == true)
            {
                html.Append("font-weight: bold;");
            }
            if (Attributes.Italic == true)
            {
                html.Append("font-style: italic;");
            }
            if (!string.IsNullOrEmpty(Attributes.Color))
            {
                html.Append("color: " + WebUtility.HtmlEncode(Attributes.Color) + ";");

            }
            if (!string.IsNullOrEmpty(Attributes.Background))
            {
                html.Append("background-color: " + WebUtility.HtmlEncode(Attributes.Background) + ";");
            }
			
			var styleDecoration = new StringBuilder();
			if(Attributes.Strike == true)
			{
				styleDecoration.Append(" line-through");
			}
			if(Attributes.Underline == true)
			{
				styleDecoration.Append(" underline");
			}
			if(styleDecoration.Length > 0)
			{
				html.Append("text-decoration:" + styleDecoration + ";");
			}
			
            if (Attributes.Size != null)
            {                
                var fontSize = new StringBuilder();
				fontSize.Append("<font size=\"");
				fontSize.Append(GetFontSize(Attributes.Size.Value));
				fontSize.Append("\">");
                result.Insert(0, fontSize.ToString());
                result.Append("</font>");
            }
            if (html.Length > 0)                            
            {                
                html.Insert(0, "<span style=\"");
                html.Append("\">");
                result.Insert(0, html.ToString());
                result.Append("</span>");
            }
            // The link is written only when IsSafeLink accepts it; otherwise the text is left
            // unlinked.
            if (!string.IsNullOrEmpty(Attributes.Link) && IsSafeLink(Attributes.Link))            
            {                                                
				var link = new StringBuilder();
				link.Append("<a href=\"");
				link.Append(WebUtility.HtmlEncode(Attributes.Link));
				link.Append("\">");
                result.Insert(0, link.ToString());
                result.Append("</a>");
            }            

            return result;            
        }

        private static bool IsSafeLink(string link)
        {
            var cleaned = new string(link.Where(c => !char.IsWhiteSpace(c) && !char.IsControl(c)).ToArray());
            var colon = cleaned.IndexOf(':');
            if (colon < 0) { return true; }
            var firstDelimiter = cleaned.IndexOfAny(new[] { '/', '?', '#' });
            if (firstDelimiter >= 0 && firstDelimiter < colon) { return true; }
            var scheme = cleaned.Substring(0, colon).ToLowerInvariant();
            return scheme == "http" || scheme == "https" || scheme == "mailto" || scheme == "tel";
        }

        private static StringBuilder FormatWhitespace(StringBuilder result)
        {            
			// Replacements do not overlap, so three spaces become " &nbsp; ", which keeps runs of
			// spaces visible in HTML.
			result.Replace("  ", " &nbsp;");
			result.Replace("\t", "<span style=\"white-space: pre\">\t</span>");			
            return result;
        }

        private static StringBuilder FormatLinebreaks(StringBuilder result)
        {                     
			result.Replace("\n", "<br />");
            return result;
        }

        private bool IsNewList(HtmlContext context)
        {
            return Attributes.List != null && Attributes.List != context.List;
        }

        private bool IsNewIndent(HtmlContext context)
        {
            return Attributes.Indent != null && Attributes.Indent != context.Indent;
        }

        /// <summary>
        /// The three IsLast checks detect a plain newline while the context holds a list, indent or
        /// header; in backward order, that newline ends the line just before the block.
        /// </summary>
        private bool IsLastItemInList(HtmlContext context)
        {
            return Attributes.List == null && Insert.Contains("\n") && context.IsInList();       
        }

        private bool IsLastIndentedItem(HtmlContext context)
        {
            return Attributes.Indent == null && Insert.Contains("\n") && context.IsIndented();
        }

        private bool IsLastHeaderItem(HtmlContext context)
        {
            return Attributes.Header == null && Insert.Contains("\n") && context.IsHeader();
        }

        /// <summary>
        /// Splits Insert on newlines and writes the context's header opener, if any. The text after
        /// the last newline is appended to the postfix with only whitespace formatting, not the
        /// op's inline styles. The rest is returned, so "a\nb" leaves Insert as "a" and puts "b"
        /// after the openers, dropping the newline itself.
        /// </summary>
        private string SplitOnNewline(HtmlContext context, StringBuilder postfix, ref HeaderType newHeaderContext)
        {

            var newlineSplit = Insert.Split(new char[] { '\n' });
            if(context.IsHeader())
            {                
                HtmlContext.ExitHeader(postfix, context.Header);                
                newHeaderContext = HeaderType.Normal;
            }

            var lastItem = new StringBuilder(WebUtility.HtmlEncode(newlineSplit[newlineSplit.Length - 1]));
            FormatWhitespace(lastItem);
            postfix.Append(lastItem);

            return string.Join("\n", newlineSplit.Take(newlineSplit.Length - 1));
        }

        /// <summary>
        /// In a list item made of several newlines, each newline past the first appends
        /// "&lt;li&gt;&lt;br /&gt;&lt;/li&gt;", and Insert collapses to a single newline. For
        /// example, "\n\n\n" adds two such items and leaves "\n", which renders as "&lt;br /&gt;".
        /// </summary>
        private void ProcessNewlineInserts(StringBuilder postfix)
        {
            var numNewlines = Insert.Count(c => c == '\n');

            if (numNewlines > 1)
            {
                // exit the list item that was entered, also need to enter a new list item
                for (int i = 0; i < numNewlines - 1; i++)
                {
                    HtmlContext.ExitListItem(postfix);
                    postfix.Append("<br />");
                    HtmlContext.EnterListItem(postfix);
                }

                Insert = "\n";
            }
        }

        /// <summary>
        /// small and any other value map to 1, large maps to 4 and huge maps to 6.
        /// </summary>
        private static string GetFontSize(FontSizeType fontSizeType)
        {
            string fontSize = "1";
            if (fontSizeType == FontSizeType.large) { fontSize = "4"; }
            else if (fontSizeType == FontSizeType.huge) { fontSize = "6"; }
	        
            return fontSize;
        }
    }
}
