using System.Collections.Generic;
using Dratavo.HelpDesk.Service.Contracts.Ticket;

namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Providers
{
    /// <summary>
    /// Interface definition for tag provider.
    /// </summary>
    public interface ITagProvider
    {
        /// <summary>
        /// Gets all tags matching specified criteria.
        /// </summary>
        /// <param name="searchText">
        /// Text to search against tag title.
        /// <para>Optional. Default is null.</para>
        /// </param>
        /// <returns>All tags else an empty enumerable.</returns>
        IEnumerable<TagModel> GetTags(string searchText);

        /// <summary>
        /// Creates the specified tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns>Created tag.</returns>
        TagModel CreateTag(TagModel tag);

        /// <summary>
        /// Updates the specified tag.
        /// </summary>
        /// <param name="tagId">The tag id.</param>
        /// <param name="tag">The tag.</param>
        /// <returns>Updated tag.</returns>
        TagModel UpdateTag(int tagId, TagModel tag);

        /// <summary>
        /// Deletes the specified tag.
        /// </summary>
        /// <param name="tagId">The tag id of the tag to delete.</param>
        void DeleteTag(int tagId);

        /// <summary>
        /// Associates the tag to a ticket.
        /// </summary>
        /// <param name="ticketId">The ticket id.</param>
        /// <param name="tag">The tag.</param>
        /// <returns>The associated tag.</returns>
        TagModel AssociateTag(string ticketId, TagModel tag);

        /// <summary>
        /// Disassociates the tag from a ticket.
        /// </summary>
        /// <param name="ticketId">The ticket id.</param>
        /// <param name="tagId">The tag id.</param>
        void DisassociateTag(string ticketId, int tagId);

        /// <summary>
        /// Disassociates the tag from a ticket.
        /// </summary>
        /// <param name="ticketId">The ticket id.</param>
        /// <param name="title">The tag title.</param>
        void DisassociateTag(string ticketId, string title);

        /// <summary>
        /// Gets the associated tags of a ticket.
        /// </summary>
        /// <param name="ticketId">The ticket id.</param>
        /// <returns>Associated tags of the specified ticket else an empty enumerable.</returns>
        IEnumerable<TagModel> GetAssociatedTags(string ticketId);

        /// <summary>
        /// Gets the associated tags of a set of tickets.
        /// </summary>
        /// <param name="ticketIds">The ticket ids.</param>
        /// <returns>Associated tags of the specified tickets else an empty dictionary.</returns>
        IDictionary<string, TagModel[]> GetAssociatedTags(IEnumerable<string> ticketIds);
    }
}
