using System.Collections.Generic;

namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Names of the features switched on in a payload object (its property names).
    /// </summary>
    public class FeatureToggle
    {
        public List<string> List { get; set; } = new List<string>();
    }
}
