namespace Dratavo.HelpDesk.Framework.Core
{
    /// <summary>
    /// A feature flag as the portals see it: its id and whether it is on.
    /// </summary>
    public interface IFeatureToggle
    {
        string Id { get; set; }

        bool IsEnabled { get; set; }
    }
}
