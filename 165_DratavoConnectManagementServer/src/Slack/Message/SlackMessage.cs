/*
 * Describes the JSON body sent to Slack's chat.postMessage: a channel, text and an ordered list of
 * blocks. Each block subclass supplies its own fixed "type" value through an overridden read-only
 * property. A small id/title pair is also defined for sharing uploaded files.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.Slack.Message
{
    /// <summary>
    /// Spec: https://api.slack.com/methods/chat.postMessage
    /// </summary>
    public class SlackMessage
    {
        [JsonPropertyName("channel")]
        public string Channel { get; set; }

        [JsonPropertyName("text")]
        public string Text { get; set; }

        /// <summary>
        /// The JsonDerivedType attributes on the abstract block make the serializer write each
        /// element's runtime subclass. A section's nested text or a context's elements therefore
        /// appear in the output, with no added type discriminator.
        /// </summary>
        [JsonPropertyName("blocks")]
        public List<SlackMessageBlock> Blocks { get; set; }
    }

    /// <summary>
    /// Spec: https://api.slack.com/reference/block-kit/blocks
    /// </summary>
    [JsonDerivedType(typeof(SlackDividerBlock))]
    [JsonDerivedType(typeof(SlackMarkdownBlock))]
    [JsonDerivedType(typeof(SlackSectionBlock))]
    [JsonDerivedType(typeof(SlackContextBlock))]
    public abstract class SlackMessageBlock
    {
        [JsonPropertyName("type")]
        public virtual string Type { get; }
    }

    public class SlackDividerBlock : SlackMessageBlock
    {
        public override string Type => "divider";
    }

    public class SlackSectionBlock : SlackMessageBlock
    {
        public override string Type => "section";

        [JsonPropertyName("text")]
        public SlackMarkdownBlock Text { get; set; }
    }

    public class SlackMarkdownBlock : SlackMessageBlock
    {
        /// <summary>
        /// Also serves as the text object nested inside section and context blocks, not only as a
        /// standalone block.
        /// </summary>
        public override string Type => "mrkdwn";

        [JsonPropertyName("text")]
        public string Text { get; set; }

        public SlackMarkdownBlock(string text)
        {
            Text = text;
        }
    }

    public class SlackContextBlock : SlackMessageBlock
    {
        public override string Type => "context";

        [JsonPropertyName("elements")]
        public List<SlackMarkdownBlock> Elements { get; set; }
    }

    /// <summary>
    /// Serialized by the client into the "files" form field, for example as
    /// [{"id":"F1","title":"a.csv"}].
    /// </summary>
    public class SlackUploadFileView
    {
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public string Id { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("title")]
        public string Title { get; set; }
    }
}
