namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Sign-in through the identity provider.
    /// </summary>
    public class LoginSettings
    {
        public string DuasEndpoint { get; set; }

        public string ClientId { get; set; }

        public bool Enabled { get; set; }
    }
}
