/*
 * Declares the data access contract for base activity records: reads by id, by id list, by
 * creation user and by parent activity, plus insert, update and delete. The id-list lookups take
 * params int arrays, so a caller may pass ids inline or hand over an existing array.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    [SuppressMessage("Microsoft.Maintainability", "CA1502: Maximum cyclomatic complexity is 25.", Justification = "Generated code.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506: Avoid excessive class coupling.", Justification = "Generated code.")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Null", Justification = "Generated code.")]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "Generated code.")]
    [SuppressMessage("Dratavo.Framework", "FX1005: NamedParamsFirstRule", Justification = "Generated code.")]
    public interface IActivityDataProvider
    {
        ICollection<ActivityData> GetAll();
        ActivityData Get(int? activityId);
        ICollection<ActivityData> GetSpecific(params int[] filter);
        ICollection<ActivityData> GetByCreationUserId(int? creationUserId);
        ICollection<ActivityData> GetByParentActivityId(int? parentActivityId);
        ICollection<ActivityData> GetByParentActivityIds(params int[] filter);
        /// <summary>
        /// ignoreColumns is a flags mask of ActivityDataColumns; combine members with |, where None
        /// is zero and All sets every bit.
        /// </summary>
        void Update(ActivityData value, ActivityDataColumns ignoreColumns);
        void Update(IEnumerable<ActivityData> entities);
        void Insert(ActivityData value);
        void Delete(int? activityId);
    }
}
