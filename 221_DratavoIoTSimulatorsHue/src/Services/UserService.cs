using Dratavo.IoT.Simulators.Hue.Models;

namespace Dratavo.IoT.Simulators.Hue.Services
{
    public class UserService
    {
        private MessageService MessageService { get; }
        private UserInfo UserInfo { get; }

        public UserService()
        {
            MessageService = new MessageService();

            // The shared user store makes a user registered in one request visible to later
            // requests.
            UserInfo = UserInfo.GetInstance();
        }

        /// <summary>
        /// authorize a user to the device simulator.
        /// </summary>
        /// <returns>Username if the user registered successfully, otherwise return null</returns>
        public string RegisterNewUser()
        {
            return UserInfo.GetInstance().AddNewUser();
        }

        /// <summary>
        /// Being authorized means only that the username is in the shared user store; no other
        /// credential is checked.
        /// </summary>
        public bool IsAuthorized(string username)
        {
            return UserInfo.IsExistingUser(username);
        }
    }
}
