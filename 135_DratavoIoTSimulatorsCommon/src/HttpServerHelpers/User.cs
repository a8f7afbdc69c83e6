/*
 * Keeps one process-wide User, which GetInstance creates on its first call and returns unchanged
 * after that; the two getters return its stored user name and password.
 */
namespace Dratavo.IoT.Simulators.Common.HttpServerHelpers
{
    public class User
    {
        private static User? userInstance;
        private readonly string? username;
        private readonly string? password;

        private User() { }

        public static User GetInstance()
        {
            if (userInstance == null)
            {
                userInstance = new User();
            }

            return userInstance;
        }

        public string? GetUserName()
        {
            return username;
        }

        public string? GetPassword()
        {
            return password;
        }
    }
}
