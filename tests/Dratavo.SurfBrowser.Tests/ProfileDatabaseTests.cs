using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Model;
using Xunit;

namespace Dratavo.SurfBrowser.Tests
{
    /// <summary>
    /// All Surf collection tests share one database, so each test uses its own URLs, tab names and
    /// files.
    /// </summary>
    [Collection("Surf")]
    public class ProfileDatabaseTests
    {
        private readonly SurfFixture surf;

        public ProfileDatabaseTests(SurfFixture surf)
        {
            this.surf = surf;
        }

        [Fact]
        public async Task BookmarksHistoryTabsAndDownloadsAreStoredAndReadBack()
        {
            var bookmarks = surf.Get<IPersonalBookmarkService>();
            bookmarks.AddBookmark(new BookmarkModel { Title = "News", Url = "https://news.example/", BookmarkType = 1, Timestamp = "1", FavIcon = "icon" });
            surf.Get<IHistoryService>().AddHistory("https://news.example/today", "Today");
            surf.Get<ITabManagementService>().AddNewTab(new TabModel { TabName = "tab-1", Title = "News", Url = "https://news.example/", TabType = "WebView" });
            var downloads = surf.Get<IDownloadService>();
            var downloadId = downloads.AddDownload(new DownloadModel { Url = "https://files.example/a.pdf", FileName = "a.pdf", ContentPath = "/tmp/a.pdf", MimeType = "application/pdf", Status = "InProgress", InterruptReason = "", DownloadTime = DateTime.Now });

            Assert.Equal("News", bookmarks.GetBookmark("https://news.example/").Title);
            Assert.Contains(await surf.Get<IHistoryService>().GetPaginated(10), h => h.Url == "https://news.example/today" && h.Title == "Today");
            Assert.Equal("https://news.example/", surf.Get<ITabManagementService>().GetTab("tab-1").Url);
            // Status must end up Completed, as read back below.
            downloads.UpdateDownloadState(downloadId, "Completed", "InProgress");
            var download = downloads.GetAllDownloads().Single(d => d.Id == downloadId);
            Assert.Equal(("a.pdf", "Completed"), (download.FileName, download.Status));
        }

        [Fact]
        public async Task RevisitOnTheSameDayRefreshesTheHistoryRowInsteadOfAddingOne()
        {
            var history = surf.Get<IHistoryService>();
            history.AddHistory("https://revisit.example/", "First");
            history.AddHistory("https://revisit.example/", "Second");

            // Rows are filtered by URL because the shared database holds history from other tests.
            var rows = (await history.GetPaginated("revisit.example", 10)).Where(h => h.Url == "https://revisit.example/").ToList();
            // A second visit on the same day leaves one row carrying the latest title.
            Assert.Equal("Second", Assert.Single(rows).Title);
        }

        [Fact]
        public void ExistingTabKeepsItsAddressWhenUpdatedWithoutOne()
        {
            var tabs = surf.Get<ITabManagementService>();
            tabs.AddNewTab(new TabModel { TabName = "tab-keep", Title = "Kept", Url = "https://kept.example/", TabType = "WebView" });

            // Re-adding an existing tab name with an empty Url returns 0 and keeps the stored
            // address.
            Assert.Equal(0, tabs.AddNewTab(new TabModel { TabName = "tab-keep", Title = "Blank", Url = "", TabType = "WebView" }));
            Assert.Equal("https://kept.example/", tabs.GetTab("tab-keep").Url);
        }

        [Fact]
        public void DownloadIsMarkedChunked()
        {
            var downloads = surf.Get<IDownloadService>();
            var id = downloads.AddDownload(new DownloadModel { Url = "https://files.example/c.bin", FileName = "c.bin", ContentPath = "/tmp/c.bin", MimeType = "application/octet-stream", Status = "InProgress", InterruptReason = "", DownloadTime = DateTime.Now });

            // Exactly one row is updated.
            Assert.Equal(1, downloads.UpdateIsDownloadChunk(id, true));
            Assert.True(downloads.GetAllDownloads().Single(d => d.Id == id).IsDownloadChunked);
        }

        [Fact]
        public void ProfileDatabaseIsEncrypted()
        {
            surf.Get<IPersonalBookmarkService>().AddBookmark(new BookmarkModel { Title = "Secret", Url = "https://secret-bookmark.example/", BookmarkType = 1, Timestamp = "1", FavIcon = "icon" });

            // The file lies under DataHome, the XDG_DATA_HOME set by the fixture.
            var file = Path.Combine(surf.DataHome, "DRATAVO", "Surf", "Surf_UserProfile.db");
            // Read as ASCII, the file must not show the bookmarked URL in plain text.
            Assert.DoesNotContain("secret-bookmark.example", Encoding.ASCII.GetString(File.ReadAllBytes(file)));
        }

        [Fact]
        public void BookmarkWithoutFavIconIsRejected()
        {
            // A bookmark with no FavIcon is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => surf.Get<IPersonalBookmarkService>().AddBookmark(new BookmarkModel { Title = "x", Url = "https://x.example/", Timestamp = "1" }));
        }
    }
}
