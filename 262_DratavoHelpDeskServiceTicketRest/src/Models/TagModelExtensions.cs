using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Ticket.Database.Interface;
using System;

namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Models
{
    /// <summary>
    /// Provides tag model extension methods.
    /// </summary>
    public static class TagModelExtensions
    {
        /// <summary>
        /// Converts tag data to tag contract.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns>The tag contract</returns>
        /// <exception cref="System.ArgumentNullException">The tag cannot be null.</exception>
        public static TagModel ToModel(this TagData tag)
        {
            // Checking for null first means a null tag raises ArgumentNullException instead of
            // failing on the first property read.
            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }

            // TagGroupId is copied unchanged so callers can match the tag to a TagGroupModel by
            // id.
            return new TagModel
            {
                TagId = tag.TagId,
                Title = tag.Title,
                TagGroupId = tag.TagGroupId
            };
        }
    }
}
