namespace Dratavo.HelpDesk.Framework.Security
{
    /// <summary>
    /// The license as stored in the settings database.
    /// </summary>
    public class LicenseDetails
    {
        public LicenseStatus Status { get; set; }
    }
}
