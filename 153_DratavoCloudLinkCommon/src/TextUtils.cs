/*
 * Reversible Base64 encoding of a string's UTF-8 bytes, using no key, so FromUnreadableString
 * restores any value.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace Dratavo.CloudLink.Common
{
    public sealed class TextUtils
    {
        public static string ToUnreadableString(string text)
        {
            // For example, "ab" becomes "YWI=", and null passes through as null.
            return text == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
        
        public static string FromUnreadableString(string text)
        {
            // Input that is not valid Base64 throws FormatException.
            return text == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
    
}
