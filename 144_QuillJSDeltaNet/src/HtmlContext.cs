/*
 * Tracks the block state that operations share while a delta is rendered from its last op to its
 * first, and writes the tags for those blocks. Because rendering runs backwards, the Enter methods
 * append closing tags and the Exit methods append opening tags; for example, EnterList writes
 * "</ol>" and ExitList writes "<ol>". A null Indent means no indentation, ListType.None means no
 * list and HeaderType.Normal means no header. InsertOperation reads this state, appends tags to
 * its postfix and then stores the new state.
 */
using System;
using System.Text;

namespace QuillJS.Delta.Net
{
    public class HtmlContext
    {
        public ListType List { get; set; }
        /// <summary>
        /// Null, not zero, means unindented: IsIndented checks HasValue, so an Indent of 0 still
        /// counts as indented.
        /// </summary>
        public int? Indent { get; set; }
        public HeaderType Header { get; set; }

        public bool IsInList()
        {
            return List != ListType.None;
        }

        public bool IsIndented()
        {
            return Indent.HasValue;
        }

        public bool IsHeader()
        {
            return Header != HeaderType.Normal;
        }

        public StringBuilder ExitList(StringBuilder html)
        {
            return ExitList(html, 0);
        }

        /// <summary>
        /// Writes the opening tag for the current List and adds a type attribute only when Indent
        /// has a value. The delta argument is subtracted from Indent to choose that nesting level's
        /// numbering style.
        /// </summary>
        public StringBuilder ExitList(StringBuilder html, int delta)
        {
            if (html == null)
                throw new ArgumentNullException("html");

            var indentAttribute = string.Empty;
            var listType = GetListType(delta);
            if (IsIndented())
            {
                indentAttribute = listType;
            }
			
            html.Append("<").Append(GetListTag(List));
            if(!string.IsNullOrEmpty(indentAttribute))
            {
                html.Append(indentAttribute);
            }
            html.Append(">");

            return html;
        }

        public static StringBuilder EnterList(StringBuilder html, ListType listType)
        {
            if (html == null)
                throw new ArgumentNullException("html");

            html.Append("</").Append(GetListTag(listType)).Append(">");

            return html;
        }

        public static StringBuilder EnterListItem(StringBuilder html)
        {
            if (html == null)
                throw new ArgumentNullException("html");

            html.Append("</li>");

            return html;
        }

        public static StringBuilder ExitListItem(StringBuilder html)
        {
            if (html == null)
                throw new ArgumentNullException("html");

            html.Append("<li>");

            return html;
        }

        public static StringBuilder EnterIndent(StringBuilder html)
        {
            if (html == null)
                throw new ArgumentNullException("html");

            html.Append("</blockquote>");

            return html;
        }

        public static StringBuilder ExitIndent(StringBuilder html)
        {
            if (html == null)
                throw new ArgumentNullException("html");

            html.Append("<blockquote>");

            return html;
        }

        public static StringBuilder EnterHeader(StringBuilder html, HeaderType headerType)
        {
            if (html == null)
                throw new ArgumentNullException("html");

            html.Append("</" + GetHeaderTag(headerType) + ">");

            return html;
        }

        public static StringBuilder ExitHeader(StringBuilder html, HeaderType headerType)
        {
            if (html == null)
                throw new ArgumentNullException("html");

            html.Append("<" + GetHeaderTag(headerType) + ">");

            return html;
        }

        /// <summary>
        /// Only ordered and bullet have tags; None, or any value outside the enum, throws
        /// NotSupportedException, so callers check IsInList first.
        /// </summary>
        private static string GetListTag(ListType listType)
        {            
			var listTag = string.Empty;

			switch (listType)
            {
                case ListType.ordered:
                    listTag = "ol";
                    break;
                case ListType.bullet:
                    listTag = "ul";
                    break;
                default:
                    throw new NotSupportedException(listType + " is not a supported list type");
            }            		

            return listTag;
        }

        /// <summary>
        /// Uses the enum name itself as the tag, so H2 becomes "H2"; Normal gives an empty string.
        /// </summary>
        private static string GetHeaderTag(HeaderType headerType)
        {
            return headerType == HeaderType.Normal ? string.Empty : headerType.ToString();
        }

        /// <summary>
        /// Cycles the ordered-list numbering by nesting depth, which is Indent minus delta. Depths
        /// 3, 6 and other multiples of 3 get no attribute. Depths 1, 4 and so on get type="a", and
        /// depths 2, 5 and so on get type="i". Bullet lists and depth 0 return empty. A negative
        /// depth such as -1 leaves a remainder of -1 in C#, so it falls through to type="i".
        /// </summary>
        private string GetListType(int delta)
        {
            var indent = Indent.GetValueOrDefault() - delta;
            if (indent != 0 && List == ListType.ordered)
            {
                if (indent % 3 == 0) { return string.Empty; }
                if (indent % 3 == 1) { return " type=\"a\""; }
                return " type=\"i\"";
            }

            return string.Empty;
        }
    }
}
