namespace Dratavo.SurfBrowser.WindowsModern.Model
{
    /// <summary>
    /// Configuration of the web filter (category) service: how many days cached categories are kept.
    /// </summary>
    public class UrlFilterConfiguration
    {
        public double RetainPeriod { get; set; }
    }
}
