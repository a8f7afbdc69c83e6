/*
 * Extension methods convert between plain strings and read-only SecureString instances. Converting
 * back copies the text through an unmanaged buffer that is zeroed and freed afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Converters
{
    internal static class SecureStringConverter
    {
        public static string ToPlainText(this SecureString secureString)
        {
            if (secureString == null)
            {
                return string.Empty;
            }

            var unmanagedString = IntPtr.Zero;

            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                // Runs even if the copy fails, so the unmanaged copy of the text is wiped and
                // released.
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        public static SecureString ToSecureString(this string value)
        {
            // Empty or whitespace-only text throws an ArgumentException instead of producing an
            // empty SecureString.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("value");
            }

            var secureString = new SecureString();

            foreach (var ch in value)
            {
                secureString.AppendChar(ch);
            }

            // After this call, the returned instance cannot be changed by callers.
            secureString.MakeReadOnly();

            return secureString;
        }
    }
}
