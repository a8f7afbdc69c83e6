namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Configuration payload the device agent sends to the browser over the pipe.
    /// </summary>
    public class SurfConfiguration
    {
        public CvPayloadList CvPayloadList { get; set; }
    }
}
