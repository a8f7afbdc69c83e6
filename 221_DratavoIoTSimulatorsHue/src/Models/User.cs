/*
 * Holds a username, set through the constructor or the property.
 */
namespace Dratavo.IoT.Simulators.Hue.Models
{
    public class User
    {
        public User() { }

        public User(string givenUsername)
        {
            Username = givenUsername;
        }

        public string Username { get; set; }
    }
}
