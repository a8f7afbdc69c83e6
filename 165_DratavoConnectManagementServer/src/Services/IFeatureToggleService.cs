/*
 * Declares listing, testing and setting of feature toggles identified by FeatureToggleEnum, each
 * against a caller-supplied ApplicationDbContext.
 */
namespace Dratavo.Connect.ManagementServer.Services;

using Database;
using DataStructures.Settings;
using WebEntities.Settings;

public interface IFeatureToggleService
{
    List<FeatureToggleView> GetFeatureToggles(ApplicationDbContext context);

    /// <summary>
    /// acceptableAgeMs defaults to 500.
    /// </summary>
    bool TestFeatureEnabled(ApplicationDbContext context, FeatureToggleEnum featureToggleName, int acceptableAgeMs = 500);

    void SetFeatureToggle(ApplicationDbContext context, FeatureToggleEnum featureToggleName, bool flag);
}
