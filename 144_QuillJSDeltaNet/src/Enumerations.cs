/*
 * Values for Quill attributes: the lowercase names match the JSON strings, while None and Normal
 * mean "no list" and "no header" in HtmlContext.
 */
using Newtonsoft.Json;

namespace QuillJS.Delta.Net
{
    public enum FontSizeType
    {
        small,
        large,
        huge
    }

    public enum HeaderType
    {
        Normal = 0,
        H1     = 1,
        H2     = 2,
        H3     = 3,
        H4     = 4,
        H5     = 5,
        H6     = 6
    }

    public enum ListType
    {
        None,
        ordered,
        bullet
    }
}
