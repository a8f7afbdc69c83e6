/*
 * Adds text-level encryption on top of any ICryptoProvider. EncryptText UTF-8 encodes the text,
 * passes the bytes to Encrypt and returns the cipher bytes as Base64; DecryptText reverses both
 * steps. A string from EncryptText can go back through DecryptText whenever the provider's Decrypt
 * inverts its Encrypt.
 */
namespace Dratavo.NetStandard.Abstractions.Cryptography
{
    using System;
    using System.Text;

    public static class CryptoProviderExtensions                                                                                       
    {                                                                                                                                  
        public static string EncryptText(this ICryptoProvider provider, string text)                                                   
        {                                                                                                                              
            if (provider == null) throw new ArgumentNullException(nameof(provider));
            // Null, empty and whitespace-only input all throw ArgumentException, so a string made
            // only of spaces cannot be encrypted.
            if (string.IsNullOrWhiteSpace(text)) throw new ArgumentException(nameof(text));

            return Convert.ToBase64String(provider.Encrypt(Encoding.UTF8.GetBytes(text)));
        }            
                                                                                                                                       
        public static string DecryptText(this ICryptoProvider provider, string text)                                                   
        {            
            if (provider == null) throw new ArgumentNullException(nameof(provider));
            if (string.IsNullOrWhiteSpace(text)) throw new ArgumentException(nameof(text));

            // The input must be valid Base64, otherwise Convert.FromBase64String throws
            // FormatException before the provider is called.
            return Encoding.UTF8.GetString(provider.Decrypt(Convert.FromBase64String(text)));
        }                                                                                                                              
    }                                                                                                                                  
}
