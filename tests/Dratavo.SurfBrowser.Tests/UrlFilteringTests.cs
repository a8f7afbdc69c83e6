using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Xunit;

namespace Dratavo.SurfBrowser.Tests
{
    [Collection("Surf")]
    public class UrlFilteringTests
    {
        private readonly SurfFixture surf;

        public UrlFilteringTests(SurfFixture surf)
        {
            this.surf = surf;
        }

        /// <summary>
        /// Each check replaces the whole payload, so settings never carry over from one case to the
        /// next.
        /// </summary>
        private Task<bool> IsAllowed(string filteringSettings, string url)
        {
            surf.Get<ISurfPayloadService>().SetPayloadConfig("{\"CvPayloadList\":{\"UrlFilteringSettings\":" + filteringSettings + "}}");
            return surf.Get<IUrlFilteringService>().IsUrlAllowedAsync(url);
        }

        [Fact]
        public async Task BlockedUrlsAreRefusedAndOthersAllowed()
        {
            // Enabled is given as the string "true" here; blocking must still apply.
            const string settings = "{\"Enabled\":\"true\",\"BlockedUrls\":[\"games.example\"]}";

            // A subdomain of a blocked host is blocked as well.
            Assert.False(await IsAllowed(settings, "https://play.games.example/level1"));
            Assert.True(await IsAllowed(settings, "https://news.example/"));
        }

        /// <summary>
        /// The cases are: the allow list beats the block list; disabled filtering allows
        /// everything; a non-web scheme is allowed; a blocked entry with scheme, www and path still
        /// blocks another path on the same host over http.
        /// </summary>
        [Theory]
        [InlineData("{\"Enabled\":true,\"BlockedUrls\":[\"example.com\"],\"AllowedUrls\":[\"docs.example.com\"]}", "https://docs.example.com/a", true)]
        [InlineData("{\"Enabled\":false,\"BlockedUrls\":[\"example.com\"]}", "https://example.com/", true)]
        [InlineData("{\"Enabled\":true,\"BlockedUrls\":[\"example.com\"]}", "surf://bookmarks", true)]
        [InlineData("{\"Enabled\":true,\"BlockedUrls\":[\"https://www.example.com/path\"]}", "http://example.com/other", false)]
        public async Task AllowListWinsAndFilteringAppliesOnlyToWebUrlsWhenEnabled(string settings, string url, bool allowed)
        {
            Assert.Equal(allowed, await IsAllowed(settings, url));
        }
    }
}
