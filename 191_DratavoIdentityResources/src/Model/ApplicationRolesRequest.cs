namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// A role to create for the application; role names must be unique without regard to case.
    /// </summary>
    public class ApplicationRolesRequest
    {
        public string RoleName { get; set; }
    }
}
