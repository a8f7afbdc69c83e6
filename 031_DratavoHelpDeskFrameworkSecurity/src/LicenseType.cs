namespace Dratavo.HelpDesk.Framework.Security
{
    /// <summary>
    /// Kind of HelpDesk license; no code of this repository names a kind.
    /// </summary>
    public enum LicenseType
    {
    }
}
