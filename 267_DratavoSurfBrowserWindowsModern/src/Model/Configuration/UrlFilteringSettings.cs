using System.Collections.Generic;

namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Url filtering: the registration of the device with the web filter (category) service, and
    /// the urls and categories that are allowed or blocked.
    /// </summary>
    public class UrlFilteringSettings
    {
        public string RegCode { get; set; }

        public string InstallationId { get; set; }

        public bool Enabled { get; set; }

        public List<string> BlockedCategories { get; set; }

        public List<string> AllowedUrls { get; set; }

        public List<string> BlockedUrls { get; set; }
    }
}
