/*
 * Username and password pair for a login request.
 */
namespace Dratavo.IoT.Simulators.HomeComfort.Models.UserModel
{
    public class LoginModel
    {
        public string Password { get; set; }
        public string Username { get; set; }
    }
}
