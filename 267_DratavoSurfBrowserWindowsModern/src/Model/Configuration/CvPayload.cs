namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Browser policy part of the payload.
    /// </summary>
    public class CvPayload
    {
        public ApplicationSettings ApplicationSettings { get; set; }
    }
}
