using System.Collections.Generic;

namespace Dratavo.SurfBrowser.WindowsModern.Model
{
    /// <summary>
    /// Categories the web filter (category) service returns for a url.
    /// </summary>
    public class UrlStatus
    {
        public List<string> Categories { get; set; }
    }
}
