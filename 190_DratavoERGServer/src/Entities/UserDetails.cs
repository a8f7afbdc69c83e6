namespace Dratavo.ERG.Entities
{
    /// <summary>
    /// Credentials for the OAuth password grant, and the device they are sent for.
    /// </summary>
    public class UserDetails
    {
        public string UserId { get; set; }
        public string Password { get; set; }
        public string DeviceId { get; set; }
        public string ClientId { get; set; }
        public string SecretId { get; set; }
    }
}
