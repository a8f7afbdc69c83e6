namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The Google API key the key service hands out to a registered installation.
    /// </summary>
    [DataContract]
    public class GoogleApiKey
    {
        [DataMember(Name = "apiKey")]
        public string ApiKey { get; set; }
    }
}
