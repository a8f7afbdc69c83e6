using System.Collections.Generic;

namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Scripts injected into pages: url (host or domain) to the script files loaded for it.
    /// </summary>
    public class ScriptSettings
    {
        public Dictionary<string, List<string>> ScriptMap { get; set; }
    }
}
