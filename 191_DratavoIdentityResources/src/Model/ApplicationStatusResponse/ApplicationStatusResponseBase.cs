namespace Dratavo.Identity.Resources.Model.ApplicationStatusResponse
{
    /// <summary>
    /// Shared by both status forms; IsActivate is nullable, so null means the value was not set.
    /// </summary>
    public class ApplicationStatusResponseBase
    {
        /// <summary>
        /// Is application activate action by super admin or disable action by super
        /// admin/tenant admin
        /// </summary>
        public bool? IsActivate { get; set; }
    }
}
