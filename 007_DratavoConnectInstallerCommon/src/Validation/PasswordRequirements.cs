/*
 * Checks a password against three rules in turn: at least MIN_LENGTH (14) characters, one
 * lower-case letter and one upper-case letter. It reports only the first rule broken, as a message
 * that names whatFor.
 */
namespace Dratavo.Connect.Installer.Common.Validation
{
    public static class PasswordRequirements
    {
        public const int MIN_LENGTH = 14;
        public static bool ValidatePasswordRequirements(string pwd, string whatFor, out string errorMessage)
        {
            errorMessage = string.Empty;
            // For example, "abcdefghijklmn" has 14 characters and passes this check but has no
            // upper-case letter, so the message returned asks for an upper case letter.
            if (pwd.Length < MIN_LENGTH)
            {
                errorMessage = $"Please specify a password for {whatFor} that is at least {MIN_LENGTH} characters long";
                return false;
            }
            if (!pwd.Any(char.IsLower))
            {
                errorMessage = "Please specify a password for " + whatFor + " that has at least 1 lower case letter";
                return false;
            }
            if (!pwd.Any(char.IsUpper))
            {
                errorMessage = "Please specify a password for " + whatFor + " that has at least 1 upper case letter";
                return false;
            }
            return true;
        }
    }
}
