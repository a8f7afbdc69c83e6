namespace Dratavo.HelpDesk.Framework.Security
{
    /// <summary>
    /// State of the HelpDesk license, ordered so that a higher value allows more.
    /// </summary>
    public enum LicenseStatus
    {
        Inactive = 0,
        Expired = 1,
        Active = 2,
        Valid = Active
    }
}
