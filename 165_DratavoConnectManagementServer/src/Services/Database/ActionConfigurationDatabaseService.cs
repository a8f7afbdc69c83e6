/*
 * Stores, updates, deletes and queries action configuration rows through an ApplicationDbContext
 * passed into every method, so the service keeps no context or entity state between calls. Inputs
 * pass through MaskPasswordHelper on add and update before saving. Update and delete look rows up
 * first with the by-id queries in this class, and they return null results instead of throwing
 * when ids are missing.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.Configurations;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <inheritdoc />
public class ActionConfigurationDatabaseService : IActionConfigurationDatabaseService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <inheritdoc />
    public async Task<ActionConfiguration> AddActionConfigurationAsync(ApplicationDbContext dbContext,
        ActionConfiguration actionConfiguration)
    {
        // The inputs are replaced by the set_SecretAction result before the entity is added, so
        // the stored value is what that helper returns, not the raw caller input.
        string secureConfigurationInput = MaskPasswordHelper.set_SecretAction(actionConfiguration.ActionConfigurationInputs);
        actionConfiguration.ActionConfigurationInputs = secureConfigurationInput;
        // The tracked entity is returned, so key values the database generates during
        // SaveChangesAsync show up on it.
        ActionConfiguration? created = dbContext.ActionConfiguration.Add(actionConfiguration).Entity;
        await dbContext.SaveChangesAsync().ConfigureAwait(false);
        return created;
    }

    /// <inheritdoc />
    public async Task<(ActionConfiguration? Updated, ActionConfiguration? Old)> UpdateActionConfigurationAsync(
        ApplicationDbContext dbContext, ActionConfiguration actionConfiguration)
    {
        ActionConfiguration? actionConfigurationInDb = await GetActionConfigurationByIdAsync(dbContext, actionConfiguration.Id)
            .ConfigureAwait(false);

        // A missing id yields (null, null) instead of an exception, which leaves callers to decide
        // how to report it.
        if (actionConfigurationInDb == null)
        {
            return (null, null);
        }

        // The snapshot is taken before any field is overwritten, so the second tuple item holds
        // the stored state as it was before this update.
        ActionConfiguration oldActionConfiguration = actionConfigurationInDb.Clone();

        //Check if password is masked, use original password if it is
        actionConfigurationInDb.Name = actionConfiguration.Name;
        // The stored inputs are passed along with the new ones, so actioninput_Filter can draw on
        // the saved value when building the result.
        actionConfigurationInDb.ActionConfigurationInputs =
            MaskPasswordHelper.actioninput_Filter(actionConfigurationInDb.ActionConfigurationInputs, actionConfiguration.ActionConfigurationInputs);
        actionConfigurationInDb.Description = actionConfiguration.Description;
        actionConfigurationInDb.LastModifiedBy = actionConfiguration.LastModifiedBy;
        actionConfigurationInDb.LastModifiedDate = actionConfiguration.LastModifiedDate;
        actionConfigurationInDb.NumberOfActions = actionConfiguration.NumberOfActions;
        // The device type links are replaced wholesale: existing ones are cleared and one link is
        // added per incoming DeviceTypeId, so an empty incoming list leaves the configuration with
        // no device types.
        actionConfigurationInDb.ActionConfigurationDeviceTypes.Clear();
        foreach (int deviceTypeId in actionConfiguration.ActionConfigurationDeviceTypes.Select(d => d.DeviceTypeId))
        {
            actionConfigurationInDb.ActionConfigurationDeviceTypes.Add(new ActionConfigurationDeviceType
            {
                ActionConfigurationId = actionConfiguration.Id, DeviceTypeId = deviceTypeId
            });
        }

        await dbContext.SaveChangesAsync().ConfigureAwait(false);
        return (actionConfigurationInDb, oldActionConfiguration);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<ActionConfiguration>?> DeleteActionConfigurationsAsync(ApplicationDbContext dbContext,
        IEnumerable<int> actionConfigurationIds)
    {
        IEnumerable<ActionConfiguration> actionConfigurationsInDb = await GetActionConfigurationByIdsAsync(dbContext, actionConfigurationIds)
            .ConfigureAwait(false);
        // Distinct ids are counted, so duplicates in the request don't fail the check; for
        // example, ids [1, 2, 2, 5] with only 1 and 2 found gives 2 against 3, so id 5 is logged
        // and null is returned with nothing deleted.
        if (actionConfigurationsInDb.Count() != actionConfigurationIds.Distinct().Count())
        {
            List<int> invalidActionConfigurationId =
                actionConfigurationIds.Distinct().Except(actionConfigurationsInDb.Select(x => x.Id)).ToList();
            Log.Error("Invalid configuration Id(s): {Join}", string.Join(",", invalidActionConfigurationId));
            return null;
        }

        // Reached only when every requested id exists; an empty id list passes the check, deletes
        // nothing and returns an empty sequence.
        await dbContext.DeleteWhereAsync<ActionConfiguration>(ac => actionConfigurationIds.Contains(ac.Id));
        Log.Information("Deleted action configurations from db with ids {ActionConfigurationIds}", actionConfigurationIds);
        return actionConfigurationsInDb;
    }

    /// <inheritdoc />
    public PaginatedItems<ActionConfiguration> GetAllActionConfigurations(ApplicationDbContext dbContext, string sortProperty, bool sortAsc, int skip, int take)
    {
        bool isSortOnRelatedEntity = false;
        string relatedEntityPropertyName = "";
        // "deviceTypeName" is cut before "Name" to "deviceType", and sorting then uses the Name
        // property of that related entity; any other value, null included, goes to Paginate
        // unchanged.
        if (sortProperty != null && sortProperty.Equals("deviceTypeName"))
        {
            sortProperty = sortProperty.Substring(0, sortProperty.IndexOf("Name"));
            isSortOnRelatedEntity = true;
            relatedEntityPropertyName = "Name";
        }
        return dbContext.ActionConfiguration.Paginate(skip, take, null, sortProperty, sortAsc, isSortOnRelatedEntity, relatedEntityPropertyName);
    }

    /// <inheritdoc />
    public async Task<ActionConfiguration?> GetActionConfigurationByIdAsync(ApplicationDbContext dbContext, int actionConfigurationId)
    {
        return await dbContext.ActionConfiguration
            .FirstOrDefaultAsync(x => x.Id == actionConfigurationId)
            .ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<ActionConfiguration>> GetActionConfigurationByIdsAsync(ApplicationDbContext dbContext, IEnumerable<int> actionConfigurationIds)
    {
        return await dbContext.ActionConfiguration
            .Where(ac => actionConfigurationIds.Contains(ac.Id))
            .ToListAsync();
    }

    /// <inheritdoc />
    public ActionConfiguration? GetActionConfigurationById(ApplicationDbContext dbContext, int actionConfigurationId)
    {
        return dbContext.ActionConfiguration
            .FirstOrDefault(x => x.Id == actionConfigurationId);
    }

    /// <inheritdoc />
    public IEnumerable<ActionConfiguration> GetActionConfigurationsByDeviceTypesIds(ApplicationDbContext dbContext, HashSet<int> deviceTypesIds)
    {
        // Joins configurations to their device type links and keeps those linked to any given
        // type; Distinct stops a configuration that matches several types from appearing once per
        // match.
        return dbContext.ActionConfiguration
            .Join(dbContext.ActionConfigurationDeviceType,
                ac => ac.Id,
                acdt => acdt.ActionConfigurationId,
                (ac, acdt) => new { Acon = ac, Acondt = acdt })
            .Where(x => deviceTypesIds.Contains(x.Acondt.DeviceTypeId))
            .Select(x => x.Acon)
            .Distinct()
            .ToList();
    }

    /// <inheritdoc />
    public IEnumerable<ActionConfiguration> GetActionConfigurationsHasConfigurationAction(ApplicationDbContext dbContext)
    {
        // This is a plain substring match on the stored inputs text, so any configuration whose
        // inputs contain that marker anywhere is returned.
        return dbContext.ActionConfiguration
                    .Where(a => a.ActionConfigurationInputs.Contains("Global_ApplyConfiguration"))
                    .ToList();
    }
}
