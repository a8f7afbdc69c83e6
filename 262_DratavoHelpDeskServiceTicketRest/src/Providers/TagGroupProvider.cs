/*
 * Manages ticket tag groups: it lists them, creates one under a new title, renames one, and
 * deletes one only when no tag belongs to it. Each write first passes the title through
 * ValidateGroupTitle and then asks the data provider whether another group already uses that
 * title. Update and delete run inside a TransactionScope, so their lookups and the write commit
 * together. Data objects become TagGroupModel through ToModel before they are returned.
 */
namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Providers
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Transactions;
    using Database.Interface;
    using Framework.Core;
    using log4net;
    using Models;
    using Service.Ticket.RestApi.Properties;
    using Contracts.Ticket;

    public class TagGroupProvider : ITagGroupProvider
    {
        public TagGroupProvider(ITagGroupDataProvider tagGroupDataProvider, ITagDataProvider tagDataProvider)
        {
            TagGroupDataProvider = tagGroupDataProvider;
            TagDataProvider = tagDataProvider;
        }

        private ITagGroupDataProvider TagGroupDataProvider { get; set; }

        private ITagDataProvider TagDataProvider { get; set; }

        public IEnumerable<TagGroupModel> GetTagGroups()
        {
            Log.TraceBegin();
            // ToArray reads the data provider now, inside the trace bracket, not later when the
            // caller enumerates the result.
            var groups = TagGroupDataProvider.GetAll().Select(data => data.ToModel()).ToArray();
            Log.TraceEnd();
            return groups;
        }


        public TagGroupModel CreateTagGroup(string title)
        {
            Log.TraceBegin();
            ValidateGroupTitle(title);
            // A title that any existing group already holds is rejected before anything is
            // inserted.
            var tagGroupData = TagGroupDataProvider.GetByTitle(title, false);
            if (tagGroupData != null)
            {
                throw new InvalidInputException(string.Format(CultureInfo.CurrentCulture, Resources.Error_TagGroupAlreadyExists, title));
            }
            tagGroupData = new TagGroupData
            {
                Title = title
            };
            TagGroupDataProvider.Insert(tagGroupData);
            // The model is built from the same object that was passed to Insert.
            var model = tagGroupData.ToModel();
            Log.TraceEnd();
            return model;
        }


        public TagGroupModel UpdateTagGroup(int tagGroupId, string title)
        {
            Log.TraceBegin();
            ValidateGroupTitle(title);
            TagGroupData tagGroupData;
            using (var tx = new TransactionScope())
            {
                 // Any group that already holds this title makes the update throw, the target
                 // group included, so saving a group under its current title fails.
                 tagGroupData = TagGroupDataProvider.GetByTitle(title, true);
                if (tagGroupData != null)
                {
                    throw new InvalidInputException(string.Format(CultureInfo.CurrentCulture, Resources.Error_TagGroupAlreadyExists, title));
                }
                // The target's existence is checked only after the title check, so a title clash
                // is reported before a missing id.
                var targetTagGroup = TagGroupDataProvider.GetSpecific(tagGroupId).FirstOrDefault();
                if (targetTagGroup == null)
                {
                    throw new NotFoundException(string.Format(CultureInfo.CurrentCulture, Resources.Error_TagGroupNotFound, tagGroupId));
                }
                tagGroupData = new TagGroupData
                {
                    TagGroupId = tagGroupId,
                    Title = title
                };
                TagGroupDataProvider.Update(tagGroupData, TagGroupDataColumns.None);
                // Reads the row back by its new title so the returned model shows what was stored.
                tagGroupData = TagGroupDataProvider.GetByTitle(title, true);
                tx.Complete();
            }
            Log.TraceEnd();
            return tagGroupData.ToModel();
        }


        public void DeleteTagGroup(int tagGroupId)
        {
            Log.TraceBegin();
            using (var tx = new TransactionScope())
            {
                // An unknown id does nothing: the scope completes and no exception is thrown.
                if (TagGroupDataProvider.GetSpecific(tagGroupId).FirstOrDefault() != null)
                {
                    // Loads every tag and checks whether any carries this TagGroupId; the throw in
                    // the else branch leaves the scope without Complete, so the transaction rolls
                    // back.
                    if (!TagDataProvider.GetAll().ToArray().Select(data => data.ToModel()).Where(tag => tag.TagGroupId == tagGroupId).Any())
                    {
                        TagGroupDataProvider.Delete(tagGroupId);
                    }
                    else
                    {
                        throw new InvalidInputException(Resources.Error_TagGroupContainsTags);
                    }
                }
                tx.Complete();
            }
            Log.TraceEnd();
        }


        /// <summary>
        /// The checks run in order: null or empty gives ArgumentNullException, more than 32
        /// characters gives FormatException, and a title with inner whitespace such as "Net work"
        /// fails the pattern with another FormatException, while "Hardware" passes all three.
        /// </summary>
        private static void ValidateGroupTitle(string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                throw new System.ArgumentNullException("title");
            }
            if (title.Length > 32)
            {
                throw new System.FormatException(Resources.Error_TagGroupLength);
            }
            if (!Regex.IsMatch(title, @"^\S*$"))
            {
                throw new System.FormatException(Resources.Error_InvalidTagGroup);
            }
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(TagGroupProvider));
    }
}
