namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System.Collections.Generic;

    /// <summary>
    /// This interface represents the Tag data provider.
    /// </summary>
    public interface ITagDataProvider
    {
        /// <summary>Get all <see cref="TagData"/> entries.</summary>
        /// <returns>An ICollection containing all <see cref="T:TagData"/>.</returns>
        ICollection<TagData> GetAll();

        /// <summary>Insert a TagData.</summary>
        /// <param name="value">An instance of <see cref="TagData"/> to insert.</param>
        void Insert(TagData value);

        /// <summary>Update a <see cref="TagData"/>.</summary>
        /// <param name="value">The value to update.</param>
        /// <param name="ignoreColumns">Those columns to ignore during update.</param>
        void Update(TagData value, TagDataColumns ignoreColumns);

        /// <summary>Delete a <see cref="TagData"/> from the database.</summary>
        /// <param name="value">The primary key of the tag.</param>
        void Delete(int? value);

        /// <summary>
        /// Get a number of Tags
        /// </summary>
        /// <param name="filter">The ids of the objects to process</param>
        /// <returns>Tags</returns>
        ICollection<TagData> GetSpecific(params int[] filter);
        
        /// <summary>
        /// Get a tag by its title
        /// </summary>
        /// <param name="title">The title of the entry to fetch</param>
        /// <param name="forUpdate">Optional parameter that indicates the intent</param>
        /// <returns>The entry</returns>
        TagData GetByTitle(string title, bool? forUpdate);
    }
}
