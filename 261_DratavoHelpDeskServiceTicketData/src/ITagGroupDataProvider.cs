namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System.Collections.Generic;

    /// <summary>
    /// This interface represents the Tag group data provider.
    /// </summary>
    public interface ITagGroupDataProvider
    {
        /// <summary>Get all <see cref="TagGroupData"/> entries.</summary>
        /// <returns>An ICollection containing all <see cref="T:TagGroupData"/>.</returns>
        ICollection<TagGroupData> GetAll();

        /// <summary>Insert a TagGroupData.</summary>
        /// <param name="value">An instance of <see cref="TagGroupData"/> to insert.</param>
        void Insert(TagGroupData value);
 
        /// <summary>Delete a <see cref="TagGroupData"/> from the database.</summary>
        /// <param name="tagGroupId">The primary key of the tag group.</param>
        void Delete(int? tagGroupId);

        /// <summary>Update a <see cref="TagGroupData"/>.</summary>
        /// <param name="value">The value to update.</param>
        /// <param name="ignoreColumns">Those columns to ignore during update.</param>
        void Update(TagGroupData value, TagGroupDataColumns ignoreColumns);

        /// <summary>
        /// Get a tag group by its title
        /// </summary>
        /// <param name="title">The title of the entry to fetch</param>
        /// <param name="forUpdate">Optional parameter that indicates the intent</param>
        /// <returns>The entry</returns>
        TagGroupData GetByTitle(string title, bool? forUpdate);

        /// <summary>Get a number of TagGroupData from the database.</summary>
        /// <param name="filter">The ids of the Tag Groups to fetch</param>
        /// <returns>Returns the matching TagGroupData.</returns>
        ICollection<TagGroupData> GetSpecific(params int[] filter);
    }
}
