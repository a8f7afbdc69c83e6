/*
 * Base op type, used for unrecognized JSON ops and rendered as empty HTML; subclasses override
 * ToHtml.
 */
using System.Text;

namespace QuillJS.Delta.Net
{
    public class Operation
    {        
        public virtual StringBuilder ToHtml(HtmlContext context)
        {
            return new StringBuilder();
        }
    }
}
