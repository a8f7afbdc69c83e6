namespace Dratavo.InfoExtraction.Models
{
    /// <summary>
    /// Hashes of a file as upper-case hex; null when they do not apply.
    /// </summary>
    public class HashInfo
    {
        public string Sha1Hash { get; set; }

        public string Sha256Hash { get; set; }
    }
}
