namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    /// <summary>
    /// A user of a location, listed in Location.User. No code here names a member of a user or adds
    /// one, so a location's user list stays empty.
    /// </summary>
    public class User
    {
    }
}
