namespace Dratavo.SurfBrowser.WindowsModern.Model
{
    /// <summary>
    /// Error returned by the web filter (category) service.
    /// </summary>
    public class CategoryErrorModel
    {
        public int ErrorCode { get; set; }
    }
}
