namespace Dratavo.ERG.Entities
{
    /// <summary>
    /// The public part of RSA.ToXmlString: Base64 modulus and exponent.
    /// </summary>
    public class RSAKeyValue
    {
        public string Modulus { get; set; }
        public string Exponent { get; set; }
    }
}
