using System.Collections.Generic;
using Dratavo.HelpDesk.Service.Contracts.Ticket;

namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Providers
{
    /// <summary>
    /// Interface definition for TagGroup provider.
    /// </summary>
    public interface ITagGroupProvider
    {
        /// <summary>
        /// Gets all TagGroups.
        /// </summary>
        /// <returns>An enumerable of TagGroup contracts.</returns>
        IEnumerable<TagGroupModel> GetTagGroups();

        /// <summary>
        /// Creates the specified tag group.
        /// </summary>
        /// <param name="title">The title of the tag group.</param>
        /// <returns>Created tag group.</returns>
        TagGroupModel CreateTagGroup(string title);

        /// <summary>
        /// Updates the specified tag group.
        /// </summary>
        /// <param name="tagGroupId">The tag group id.</param>
        /// <param name="title">The tag group title.</param>
        /// <returns>Updated tag group.</returns>
        TagGroupModel UpdateTagGroup(int tagGroupId, string title);

        /// <summary>
        /// Deletes the specified tag group.
        /// </summary>
        /// <param name="tagGroupId">The tag group id of the tag group to delete.</param>
        void DeleteTagGroup(int tagGroupId);
    }
}
