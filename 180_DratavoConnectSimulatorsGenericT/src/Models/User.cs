/*
 * Holds one process-wide user name and password pair. The first GetInstance call reads the user
 * name from settings and decrypts the secured password through the encryption utility. Later calls
 * return that same instance and ignore the arguments they pass.
 */
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Simulators.GenericThermal.Config;
using Microsoft.Extensions.Configuration;
using Dratavo.Connect.Simulators.GenericThermal.Helpers;

namespace Dratavo.Connect.Simulators.GenericThermal.Models
{
    /// <summary>
    /// Not appropriate for publicly safe APIs
    /// </summary>
    public class User
    {
        private static User userInstance;

        private readonly string username;
        private readonly string password;

        private User(AppSettings Settings, IConfigEncryptionUtility encryptionUtility)
        {
            username = Settings.UserName;
            // Decryption happens once, here. GetPassword then returns the stored plain value
            // without calling the utility again.
            password = encryptionUtility.DecryptConfigValue(Settings.PasswordSecured);
        }

        public static User GetInstance(AppSettings Settings, IConfigEncryptionUtility encryptionUtility)
        {
            return userInstance ?? (userInstance = new User(Settings, encryptionUtility));
        }

        public string GetUserName()
        {
            return username;
        }

        public string GetPassword()
        {
            return password;
        }
    }
}
