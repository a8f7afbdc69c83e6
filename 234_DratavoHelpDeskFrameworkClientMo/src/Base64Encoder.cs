namespace Dratavo.HelpDesk.Framework.Security
{
    using System;
    using System.Text;

    public static class Base64Encoder
    {
        /// <summary>
        /// The text's UTF-8 bytes in base64, as HTTP Basic credentials take them.
        /// </summary>
        public static string Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }
    }
}
