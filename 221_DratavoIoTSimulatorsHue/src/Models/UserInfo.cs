using System;
using System.Collections.Generic;

namespace Dratavo.IoT.Simulators.Hue.Models
{
    /// <summary>
    /// The users registered with the simulator, one store shared by every request.
    /// </summary>
    public class UserInfo
    {
        private static readonly UserInfo Instance = new UserInfo();

        private readonly Dictionary<string, User> users = new Dictionary<string, User>();

        public static UserInfo GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Registers a user under a new random username.
        /// </summary>
        /// <returns>The username, or null when it could not be added.</returns>
        public string AddNewUser()
        {
            var user = new User(Guid.NewGuid().ToString("N"));
            lock (users)
            {
                if (users.ContainsKey(user.Username))
                {
                    return null;
                }
                users.Add(user.Username, user);
            }
            return user.Username;
        }

        public bool IsExistingUser(string username)
        {
            lock (users)
            {
                return username != null && users.ContainsKey(username);
            }
        }
    }
}
