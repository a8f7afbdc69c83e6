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
        Valid = Active,

        // Requirements below Inactive: the request passes whatever the license says
        // (the value is never shared, so "License is Expired" still prints as it did).
        Unlicensed = -4,
        NotRegistered = -3,
        NotActivated = -2,
        TrialExpired = -1,

        // Requirements that need an active license: LicenseInfo reports no state above Active.
        Trial = Active,
        Limited = Active,
        Licensed = Active,
        Full = Active,
        Enabled = Active,
        Default = Active
    }
}
