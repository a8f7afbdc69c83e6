/*
 * Checks email address syntax with one shared compiled regular expression. Null, empty or
 * whitespace input returns false without matching. A match that runs past the one-second timeout
 * throws RegexMatchTimeoutException instead of returning.
 */
using System;
using System.Text.RegularExpressions;

namespace Dratavo.Connect.Email;

public class Utilities
{
    // https://www.regular-expressions.info/email.html
    private static Regex regex = new Regex("^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-zA-Z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-zA-Z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-zA-Z][-\\w]*[0-9a-zA-Z]*\\.)+[a-zA-Z0-9][\\-a-zA-Z0-9]{0,22}[a-zA-Z0-9]))$", RegexOptions.Compiled, TimeSpan.FromSeconds(1));

    public static bool IsValidEmailAddress(string email)
    {
        if (string.IsNullOrWhiteSpace(email))
        {
            return false;
        }

        return regex.Match(email).Success;
    }
}
