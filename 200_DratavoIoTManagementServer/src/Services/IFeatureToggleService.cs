/*
 * Declares listing, testing and setting feature toggles through an ApplicationDbContext.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.WebEntities.Settings;

namespace Dratavo.IoT.ManagementServer.Services;

public interface IFeatureToggleService
{
    List<FeatureToggleView> GetFeatureToggles(ApplicationDbContext context);

    /// <summary>
    /// acceptableAgeMs defaults to 500 when not given.
    /// </summary>
    bool TestFeatureEnabled(ApplicationDbContext context, FeatureToggleEnum featureToggleName, int acceptableAgeMs = 500);

    void SetFeatureToggle(ApplicationDbContext context, FeatureToggleEnum featureToggleName, bool flag);
}
