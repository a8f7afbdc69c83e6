namespace Dratavo.HelpDesk.Framework.Core.Cryptography
{
    using System.Collections.Generic;

    /// <summary>
    /// RSA encrypts only short texts; a longer one is encrypted in pieces, joined by '|' (not a base64 character).
    /// </summary>
    public static class RsaKeyExtensions
    {
        private const int PieceLength = 100;

        public static bool TryEncryptLongPayload(this IRsaKey rsaKey, string plainText, out string encrypted)
        {
            var pieces = new List<string>();
            for (int start = 0; start < plainText.Length || start == 0; start += PieceLength)
            {
                string piece;
                if (!rsaKey.TryEncrypt64(plainText.Substring(start, System.Math.Min(PieceLength, plainText.Length - start)), out piece))
                {
                    encrypted = null;
                    return false;
                }
                pieces.Add(piece);
            }
            encrypted = string.Join("|", pieces);
            return true;
        }
    }
}
