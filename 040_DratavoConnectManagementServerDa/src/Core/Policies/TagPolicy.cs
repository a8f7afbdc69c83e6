/*
 * Declares TagPolicy, which adds no members and inherits everything from
 * DeletionTrackedTaggableEntity.
 */
#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Core.Policies {
    public class TagPolicy : DeletionTrackedTaggableEntity {
    }

}
