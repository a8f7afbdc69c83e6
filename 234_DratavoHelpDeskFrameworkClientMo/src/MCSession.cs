namespace Dratavo.HelpDesk.Framework.Client.MobiControl
{
    /// <summary>
    /// A user's session on the management server's web console.
    /// </summary>
    public class MCSession
    {
        public string SessionId { get; set; }

        public string AuthToken { get; set; }
    }
}
