namespace Dratavo.InfoExtraction.Models
{
    /// <summary>
    /// The three parts of an AppLocker publisher rule: publisher (signer), product and binary name.
    /// </summary>
    public class PublisherInfo
    {
        public string Publisher { get; set; }

        public string ProductName { get; set; }

        public string BinaryName { get; set; }
    }
}
