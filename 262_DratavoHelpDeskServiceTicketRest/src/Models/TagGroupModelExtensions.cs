using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Ticket.Database.Interface;
using System;

namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Models
{
    /// <summary>
    /// Provides tag group model extension methods.
    /// </summary>
    public static class TagGroupModelExtensions
    {
        /// <summary>
        /// Converts tag group data to group contract.
        /// </summary>
        /// <param name="tagGroup">The tag group.</param>
        /// <returns>The tag group contract</returns>
        /// <exception cref="System.ArgumentNullException">The tag group cannot be null. </exception>
        public static TagGroupModel ToModel(this TagGroupData tagGroup)
        {
            // Checking for null first means a null tag group raises ArgumentNullException instead
            // of failing on the first property read.
            if (tagGroup == null)
            {
                throw new ArgumentNullException("tagGroup");
            }

            // Only the id and title are copied, so any other data on the tag group is left out of
            // the model.
            return new TagGroupModel
            {
                TagGroupId = tagGroup.TagGroupId,
                Title = tagGroup.Title
            };
        }
    }
}
