/*
 * Holds dotted object identifiers for SCEP message attributes. Six share one arc, ending in .2
 * through .7, and the last is the challenge-password identifier.
 */
namespace Dratavo.Cryptography.Scep.ASN1
{
    public static class ScepObjectIdentifier
    {
        public const string MessageType = "2.16.840.1.113733.1.9.2";
        public const string PkiStatus = "2.16.840.1.113733.1.9.3";
        public const string FailInfo = "2.16.840.1.113733.1.9.4";
        public const string SenderNonce = "2.16.840.1.113733.1.9.5";
        public const string RecipientNonce = "2.16.840.1.113733.1.9.6";
        public const string TransId = "2.16.840.1.113733.1.9.7";
        public const string ChallengePasswordOid = "1.2.840.113549.1.9.7";
    }
}
