namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <summary>
    /// Brings the schema of an existing profile database up to the running version.
    /// </summary>
    internal interface IUpgradeService
    {
        void UpgradeSurfVerison();
    }
}
