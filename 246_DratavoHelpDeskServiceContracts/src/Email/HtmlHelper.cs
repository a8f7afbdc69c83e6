/*
 * Parses HTML email bodies with HtmlAgilityPack and inspects or rewrites their img elements.
 * GetMainNode turns a string into a document root, GetImageNodes collects every img under it, and
 * the private filter picks images by the start of their src. ReplaceInsecureImageLinks chains
 * these steps, swaps each http: image for a placeholder with a text note of the old link, and then
 * serializes the changed tree. Other helpers tag inline cid: images with attachment ids and blank
 * an image's src in favour of another attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;

namespace Dratavo.HelpDesk.Service.Contracts.Email
{
    public static class HtmlHelper
    {
        public static readonly string PlaceHolderImage = "https://helpservices.example/resources/images/notifications/grey/icon-noimage.png";

        public static HtmlNode GetMainNode(string html)
        {
            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(html);

            return htmlDoc.DocumentNode;
        }

        public static IEnumerable<HtmlNode> GetImageNodes(HtmlNode mainNode)
        {
            if (mainNode == null)
            {
                throw new ArgumentNullException("mainNode");
            }

            // SelectNodes gives null when nothing matches, so an empty collection is returned and
            // callers can enumerate without a null check.
            return mainNode.SelectNodes("//img") ?? (new HtmlNodeCollection(null));
        }

        public static IEnumerable<HtmlNode> GetInsecureImageLinks(IEnumerable<HtmlNode> imageNodes)
        {
            // The prefix test ignores case, so "HTTP:" matches, while https: links do not because
            // they start with "https" rather than "http:".
            return GetSpecificImageSource(imageNodes, "http:");
        }

        public static IEnumerable<HtmlNode> GetDataUrlImages(IEnumerable<HtmlNode> imageNodes)
        {
            return GetSpecificImageSource(imageNodes, "data:");
        }

        public static bool HasInsecureImageLinks(string html)
        {
            var mainNode = GetMainNode(html);
            var imageNodes = GetImageNodes(mainNode);
            var insecureLinks = GetInsecureImageLinks(imageNodes);

            return insecureLinks.Any();
        }

        public static string ReplaceInsecureImageLinks(string html)
        {
            var mainNode = GetMainNode(html);
            var imageNodes = GetImageNodes(mainNode);
            var insecureLinks = GetInsecureImageLinks(imageNodes);

            foreach (var insecureLink in insecureLinks)
            {
                // The original src is kept before it is overwritten so it can be shown in the note
                // that follows the image.
                var value = insecureLink.Attributes["src"].Value;
                insecureLink.Attributes["src"].Value = PlaceHolderImage;
                // Size and style are dropped so the placeholder is not laid out with the removed
                // image's dimensions.
                insecureLink.Attributes.Remove("width");
                insecureLink.Attributes.Remove("height");
                insecureLink.Attributes.Remove("style");
                // The old link is de-entitized and then HTML-encoded, so "a&amp;b" becomes "a&b"
                // and then "a&amp;b" again, shown once-encoded as text in a span placed just after
                // the img.
                insecureLink.ParentNode.InsertAfter(
                    HtmlNode.CreateNode(string.Format(System.Globalization.CultureInfo.InvariantCulture, @"<span style="""">&nbsp;[Linked Content: {0}]&nbsp;</span>", System.Net.WebUtility.HtmlEncode(HtmlEntity.DeEntitize(value)))),
                    insecureLink);
            }

            // Nodes were changed in place, so the root's OuterHtml is the whole rewritten
            // document.
            return mainNode.OuterHtml;
        }

        public static void AddAttachmentIdToImage(IEnumerable<HtmlNode> imageNodes, string contentId, string attachmentId)
        {
            var src = "cid:" + contentId;
            // Images match only on an exact, case-sensitive src; for example, contentId "img1"
            // matches "cid:img1". Images with no src compare as empty and are skipped.
            var filteredImageNodes = imageNodes.Where(n => n.GetAttributeValue("src", string.Empty) == src);

            foreach (var node in filteredImageNodes)
            {
                node.Attributes.Add("attachmentid", attachmentId);
            }
        }

        public static string GetImageSourceAttribute(HtmlNode imageNode)
        {
            if (imageNode == null)
            {
                throw new ArgumentNullException("imageNode");
            }

            return imageNode.GetAttributeValue("src", string.Empty);
        }

        public static void SetImageSourceAttribute(HtmlNode imageNode, string key, string value)
        {
            if (imageNode == null)
            {
                throw new ArgumentNullException("imageNode");
            }

            // The src is emptied, not copied, and the caller's key and value are added as a
            // separate attribute.
            imageNode.Attributes.Remove("src");
            imageNode.Attributes.Add("src", string.Empty);
            imageNode.Attributes.Add(key, value);
        }

        private static IEnumerable<HtmlNode> GetSpecificImageSource(IEnumerable<HtmlNode> imageNodes, string sourceStartingString)
        {
            // A missing src reads as an empty string, which starts with neither prefix, so such
            // images are never returned.
            return imageNodes.Where(n => 
                n.GetAttributeValue("src", string.Empty)
                .StartsWith(sourceStartingString, StringComparison.OrdinalIgnoreCase));
        }
    }
}
