using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
namespace Dratavo.IoT.ManagementServer.Services.Rules;

/// <summary>
/// Removes rules together with their Transaction Engine records. DeleteDeviceRulesAsync and
/// DeleteDeviceTypeRulesAsync leave saving to the caller, so the caller must call SaveChanges on
/// the same context afterwards or the database deletions are lost. DeleteDeviceRulesAsync takes
/// params, so passing no device ids is a valid call. DeleteRulesAsync returns an id sequence, which
/// can include rules from nested workflows beyond the ids passed in.
/// </summary>
public interface IRuleDeletionService
{
    /// <summary>
    ///     Deletes all rules of a given rule id, it also cleans up all transaction records managed by TxnEngine.
    /// </summary>
    /// <remarks>
    ///     This function will remove all rules in nested and related workflows too. For example, if the given Rule Id array
    ///     contains a parent rule of a workflow, all nested workflows' rules will be also be removed from the transaction
    ///     engine.
    /// </remarks>
    /// <param name="context">The Database object.</param>
    /// <param name="ruleIds">Rules Ids in bulk.</param>
    Task<IEnumerable<int>> DeleteRulesAsync(ApplicationDbContext context, IEnumerable<int> ruleIds);

    /// <summary>
    /// Deletes all rules of a given device id. It also cleans up all transaction records managed by TxnEngine.
    /// This operation is used when the device is moved to the trash.
    /// </summary>
    /// <returns>This function does NOT save the changes to the ApplicationDbContext</returns>
    Task DeleteDeviceRulesAsync(ApplicationDbContext context, params int[] deviceIds);
    
    /// <summary>
    /// Deletes all rules of a given device group id. It also cleans up all transaction records managed by TxnEngine.
    /// </summary>
    Task DeleteDeviceGroupRulesAsync(ApplicationDbContext context, int groupId);

    /// <summary>
    /// Deletes all rules of a given device type id. It also cleans up all transaction records managed by TxnEngine.
    /// </summary>
    /// <remarks>This function does NOT save the changes to the ApplicationDbContext.</remarks>
    Task DeleteDeviceTypeRulesAsync(ApplicationDbContext context, int deviceTypeId);
}
