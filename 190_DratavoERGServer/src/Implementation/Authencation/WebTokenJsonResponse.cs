namespace Dratavo.ERG.Server.Implementation.Authencation
{
    /// <summary>
    /// Shape of the OAuth token JSON. The property names must match the server's field names.
    /// </summary>
    public class WebTokenJsonResponse
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
    }
}
