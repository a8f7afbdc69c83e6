/*
 * Checks email address syntax for EmailBuilder against one shared regex.
 */
using System;
using System.Text.RegularExpressions;

namespace Dratavo.IoT.Email
{
    public class Utilities
    {
        /// <summary>
        /// Compiled once and shared. A match running longer than one second throws
        /// RegexMatchTimeoutException instead of returning false.
        /// </summary>
        private static Regex regex = new Regex(@"^(?("")("".+?(?<!\\)""@)|(([0-9a-zA-Z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-zA-Z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-zA-Z][-\w]*[0-9a-zA-Z]*\.)+[a-zA-Z0-9][\-a-zA-Z0-9]{0,22}[a-zA-Z0-9]))$", RegexOptions.Compiled, new TimeSpan(0, 0, 1));

        public static bool IsValidEmailAddress(string email)
        {
            // Null, empty or whitespace input returns false without running the regex.
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }
            var match = regex.Match(email);
            return match.Success;
        }
    }
}
