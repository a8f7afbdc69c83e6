using QuillJS.Delta.Net;
using Xunit;

public class QuillDeltaHtmlTests
{
    [Fact]
    public void DeltaWithHeaderFormattingLinkAndListBecomesHtml()
    {
        // Block formats such as header and list sit on the "\n" insert that ends a line. Inline
        // formats sit on the text insert.
        const string delta = "{\"ops\":[" +
            "{\"insert\":\"Title\"},{\"insert\":\"\\n\",\"attributes\":{\"header\":1}}," +
            "{\"insert\":\"Hi \"},{\"insert\":\"bold\",\"attributes\":{\"bold\":true}},{\"insert\":\" \"}," +
            "{\"insert\":\"it\",\"attributes\":{\"italic\":true}},{\"insert\":\" \"}," +
            "{\"insert\":\"site\",\"attributes\":{\"link\":\"https://x.test/?a=1&b=2\"}},{\"insert\":\"\\n\"}," +
            "{\"insert\":\"one\"},{\"insert\":\"\\n\",\"attributes\":{\"list\":\"bullet\"}}," +
            "{\"insert\":\"two\"},{\"insert\":\"\\n\",\"attributes\":{\"list\":\"bullet\"}}," +
            "{\"insert\":\"end\\n\"}]}";

        // Each line ends in <br /> inside its block element. The "&" in the link becomes "&amp;".
        Assert.Equal(
            "<H1>Title<br /></H1>Hi <span style=\"font-weight: bold;\">bold</span> " +
            "<span style=\"font-style: italic;\">it</span> <a href=\"https://x.test/?a=1&amp;b=2\">site</a>" +
            "<ul><li>one<br /></li><li>two<br /></li></ul>end<br />",
            delta.ToDeltaFormat().ComposeHtml());
    }

    [Fact]
    public void OrderedListClosesAtTheEndOfTheDocument()
    {
        // No plain line follows the list, so the <ol> must be closed when the ops run out.
        const string delta = "{\"ops\":[{\"insert\":\"a\"},{\"insert\":\"\\n\",\"attributes\":{\"list\":\"ordered\"}}," +
            "{\"insert\":\"b\"},{\"insert\":\"\\n\",\"attributes\":{\"list\":\"ordered\"}}]}";

        Assert.Equal("<ol><li>a<br /></li><li>b<br /></li></ol>", delta.ToDeltaFormat().ComposeHtml());
    }

    [Fact]
    public void TextIsHtmlEncoded()
    {
        Assert.Equal("x &lt;b&gt;<br />", "{\"ops\":[{\"insert\":\"x <b>\\n\"}]}".ToDeltaFormat().ComposeHtml());
    }

    /// <summary>
    /// Retain and delete ops describe edits rather than a document. Those, and input that is not
    /// JSON, give null instead of throwing.
    /// </summary>
    [Theory]
    [InlineData("{\"ops\":[{\"retain\":3}]}")]
    [InlineData("{\"ops\":[{\"delete\":1}]}")]
    [InlineData("not json")]
    public void UncomposedOrInvalidDeltaGivesNull(string delta)
    {
        Assert.Null(delta.ToDeltaFormat());
    }
}
