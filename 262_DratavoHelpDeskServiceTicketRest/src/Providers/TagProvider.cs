/*
 * Manages tags and their links to incident tickets, built on separate data providers for tags, tag
 * groups and ticket-tag mappings. Reads return tag models sorted by title without regard to case,
 * and search results are ranked by where the term falls in the title. Writes validate input and
 * then run inside a TransactionScope so that related rows change together, and nested helpers join
 * the caller's ambient transaction. Associating or disassociating a tag also publishes a create or
 * delete message through the messenger and refreshes the ticket's update date through the ticket
 * provider. Creating a missing tag is allowed either by a configuration switch for user-defined
 * tags or by a SystemAdmin claim for predefined tags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Security.Claims;
using System.Transactions;
using Dratavo.HelpDesk.Framework.Configuration.Providers;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.RestApi.Models;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Ticket.Database.Interface;
using Dratavo.HelpDesk.Service.Ticket.RestApi.Models;
using StringResources = Dratavo.HelpDesk.Service.Ticket.RestApi.Properties.Resources;

namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Providers
{
    /// <summary>
    /// The tag provider is responsible to provide the basic CRUD operations wrapping the database data providers.
    /// </summary>
    public class TagProvider : ITagProvider
    {
        /// <summary>
        /// The tag ticket association type name.
        /// </summary>
        public const string TicketTagAssociationTypeName = "tag-association";

        /// <summary>
        /// A static logger shared by all instances of the provider.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(TagProvider));

        /// <summary>
        /// Initializes a new instance of the <see cref="TagProvider"/> class.
        /// </summary>
        /// <param name="tagDataProvider">The tag data wrapper.</param>
        /// <param name="ticketDataProvider">The Incident ticket data wrapper.</param>
        /// <param name="tagGroupDataProvider">The tag group data wrapper.</param>
        /// <param name="ticketTagDataWrapper">The incident ticket tag map data wrapper.</param>
        /// <param name="ticketProvider">The ticket provider.</param>
        /// <param name="configurationProvider">The configuration provider.</param>
        /// <param name="principal">The principal.</param>
        /// <param name="messenger">The messenger for queues operations.</param>
        public TagProvider(ITagDataProvider tagDataProvider, IIncidentTicketDataWrapper ticketDataProvider, ITagGroupDataProvider tagGroupDataProvider, ITicketTagDataProvider ticketTagDataWrapper, ITicketProvider ticketProvider, IConfigurationProvider configurationProvider, ClaimsPrincipal principal, IMessenger messenger)
        {
            // Dependencies are stored as given, with no null checks, so a missing one shows up
            // only when a method first uses it.
            TagDataProvider = tagDataProvider;
            TicketDataProvider = ticketDataProvider;
            TagGroupDataProvider = tagGroupDataProvider;
            TicketTagDataWrapper = ticketTagDataWrapper;
            TicketProvider = ticketProvider;
            ConfigurationProvider = configurationProvider;
            Principal = principal;
            Messenger = messenger;
        }

        /// <summary>
        /// These properties are set only by the constructor, and the private setters are not used
        /// anywhere else in the class.
        /// </summary>
        private ITicketTagDataProvider TicketTagDataWrapper { get; set; }

        private ITagDataProvider TagDataProvider { get; set; }

        private IIncidentTicketDataWrapper TicketDataProvider { get; set; }

        private ITagGroupDataProvider TagGroupDataProvider { get; set; }

        private ITicketProvider TicketProvider { get; set; }

        private IConfigurationProvider ConfigurationProvider { get; set; }

        /// <summary>
        /// The caller's identity. Its user info id is stamped on published messages, and its
        /// SystemAdmin claim decides who may create predefined tags.
        /// </summary>
        private ClaimsPrincipal Principal { get; set; }

        /// <summary>
        /// Receives the Ticket.Association.Tag.Created and Ticket.Association.Tag.Deleted messages
        /// raised when links change.
        /// </summary>
        private IMessenger Messenger { get; set; }

        /// <summary>
        /// Gets all the tags after filtering it.
        /// </summary>
        /// <param name="searchText">The search text.</param>
        /// <returns>Returns all available tags. If search text is of length greater than zero, returns filtered tags.</returns>
        public IEnumerable<TagModel> GetTags(string searchText)
        {
            Log.TraceBegin();

            // Building the array reads the tag store once, and every filter below then works on
            // the same model instances, which Except compares.
            IEnumerable<TagModel> dbTags = TagDataProvider.GetAll().Select(data => data.ToModel()).ToArray();
            // Null, empty or whitespace-only search text skips the ranking and returns every tag
            // sorted by title.
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                // Prefix matches form the first group. For the term "net", both "Net" and
                // "network" land here.
                var tagsThatStartWithTerm = dbTags.Where(tag => tag.Title.StartsWith(searchText, StringComparison.CurrentCultureIgnoreCase)).OrderBy(tag => tag.Title, StringComparer.CurrentCultureIgnoreCase);
                // The length check keeps a title equal to the term out of this group. The IndexOf
                // test accepts a title only when the first occurrence of the term ends the title:
                // for "ethernet" and "net", 5 == 8 - 3.
                var tagsThatEndWithTerm = dbTags
                    .Where(tag => tag.Title.Length > searchText.Length && tag.Title.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) == tag.Title.Length - searchText.Length)
                    .Except(tagsThatStartWithTerm)
                    .OrderBy(tag => tag.Title, StringComparer.CurrentCultureIgnoreCase);
                // Titles with the term anywhere, minus the prefix and suffix groups, leave the
                // inner matches: "internetwork" has "net" at index 5, which is neither the start
                // nor the end.
                var tagsThatContainTerm = dbTags
                    .Where(tag => tag.Title.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    .Except(tagsThatStartWithTerm).Except(tagsThatEndWithTerm)
                    .OrderBy(tag => tag.Title, StringComparer.CurrentCultureIgnoreCase);
                // The final order is prefix matches, then inner matches, then suffix matches, each
                // sorted by title. For "net" this gives Net, network, internetwork, ethernet. The
                // sequence is lazy, so filtering and sorting run when the caller enumerates it,
                // after TraceEnd has logged.
                dbTags = tagsThatStartWithTerm.Concat(tagsThatContainTerm).Concat(tagsThatEndWithTerm);
            }
            else
            {
                // Without a search term, the whole list is sorted by title with a case-insensitive
                // comparison in the current culture.
                dbTags = dbTags.OrderBy(tag => tag.Title, StringComparer.CurrentCultureIgnoreCase);
            }

            Log.TraceEnd();

            return dbTags;
        }

        /// <summary>
        /// Updates the tag.
        /// </summary>
        /// <param name="tagId">The tag identifier.</param>
        /// <param name="tag">The tag.</param>
        /// <returns>Returns the tag model.</returns>
        public TagModel UpdateTag(int tagId, TagModel tag)
        {
            Log.TraceBegin();

            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }

            // Input check
            ValidateTagTitle(tag.Title);

            // Existence is checked before the transaction opens, so an unknown tag id fails with
            // NotFoundException without starting one.
            if (TagDataProvider.GetSpecific(tagId).FirstOrDefault() == null)
            {
                throw new NotFoundException(string.Format(CultureInfo.CurrentCulture, StringResources.Error_TagNotFound, tagId));
            }

            TagData dbTagData;
            using (var transactionScope = new TransactionScope())
            {
                // Input check for duplicate tag title with tagId or there is other tags exists with the duplicate title
                dbTagData = TagDataProvider.GetByTitle(tag.Title, true);
                // A title owned by the same tag is allowed, so saving a tag without renaming it
                // passes. For example, renaming tag 5 to a title held by tag 7 throws, while
                // keeping tag 5's own title does not.
                if (dbTagData != null && tagId != dbTagData.TagId)
                {
                    throw new InvalidInputException(string.Format(CultureInfo.CurrentCulture, StringResources.Error_TagAlreadyExists, tag.Title));
                }

                // A null group id skips the tag group lookup.
                if (tag.TagGroupId != null)
                {
                    // Input check
                    if (TagGroupDataProvider.GetSpecific((int)tag.TagGroupId).FirstOrDefault() == null)
                    {
                        throw new NotFoundException(string.Format(CultureInfo.CurrentCulture, StringResources.Error_TagGroupNotFound, tag.TagGroupId));
                    }
                }

                dbTagData = new TagData
                {
                    TagId = tagId,
                    Title = tag.Title,
                    TagGroupId = tag.TagGroupId
                };

                // After the update, the tag is read again by its new title so that the returned
                // model reflects what the store holds.
                TagDataProvider.Update(dbTagData, TagDataColumns.None);
                dbTagData = TagDataProvider.GetByTitle(tag.Title, true);
                // If any check above throws, the scope is disposed without Complete and the update
                // is rolled back.
                transactionScope.Complete();
            }

            Log.TraceEnd();

            return dbTagData.ToModel();
        }

        /// <summary>
        /// Deletes the tag.
        /// </summary>
        /// <param name="tagId">The tag identifier.</param>
        public void DeleteTag(int tagId)
        {
            Log.TraceBegin();

            // An unknown id is ignored without error, so deleting the same tag twice does nothing
            // the second time.
            var tagData = TagDataProvider.GetSpecific(tagId).FirstOrDefault();
            if (tagData != null)
            {
                // Mapping rows are removed before the tag inside one transaction. Either both go
                // or neither does, and no association row is left pointing at a removed tag id.
                using (var transactionScope = new TransactionScope())
                {
                    // Remove tags from ticket-tag mapping tables
                    TicketTagDataWrapper.Delete(tagId);
                    TagDataProvider.Delete(tagData.TagId);
                    transactionScope.Complete();
                }
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// Creates the user defined tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns>Returns the created tag.</returns>
        public TagModel CreateTag(TagModel tag)
        {
            Log.TraceBegin();

            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }

            // Passing false selects the predefined-tag path. A missing title is inserted with the
            // requested group only for callers holding the SystemAdmin claim, while an existing
            // title is returned as it is.
            var returnedTagData = GetOrCreateTag(tag, false).ToModel();

            // An existing tag is accepted only when its group matches the request. Asking for
            // "vpn" in group 4 when "vpn" exists in group 3 throws, whereas asking again with
            // group 3 returns the existing tag unchanged.
            if (tag.TagGroupId != returnedTagData.TagGroupId)
            {
                throw new InvalidInputException(StringResources.Error_DuplicateTagTitle);
            }

            Log.TraceEnd();

            return returnedTagData;
        }

        /// <summary>
        /// Associates the tag to the Incident ticket.
        /// </summary>
        /// <param name="ticketId">The Incident ticket identifier.</param>
        /// <param name="tag">The tag.</param>
        /// <returns>Returns the tag model.</returns>
        public TagModel AssociateTag(string ticketId, TagModel tag)
        {
            // Goes through the user-defined path, so a title not yet stored is created only when
            // the tag configuration enables user-defined tags, and it is created without any
            // group.
            return AssociateTag(ticketId, tag, true);
        }

        /// <summary>
        /// Dissociates the tag from the Incident ticket.
        /// </summary>
        /// <param name="ticketId">The Incident ticket identifier.</param>
        /// <param name="title">The tag title.</param>
        public void DisassociateTag(string ticketId, string title)
        {
            Log.TraceBegin();

            // Input check
            if (string.IsNullOrWhiteSpace(ticketId))
            {
                throw new ArgumentNullException("ticketId");
            }

            // Both arguments are rejected when null, empty or whitespace only, and each failure
            // reports ArgumentNullException.
            if (string.IsNullOrWhiteSpace(title))
            {
                throw new ArgumentNullException("title");
            }

            // The lookup and the delegation share one transaction. The overload called below opens
            // its own scope, which joins this ambient one under the default TransactionScope
            // option.
            using (var transactionScope = new TransactionScope())
            {
                // An unknown title is logged and treated as success rather than as an error.
                var dbTag = TagDataProvider.GetByTitle(title, false);
                if (dbTag != null)
                {
                    DisassociateTag(ticketId, dbTag.TagId);
                }
                else
                {
                    Log.InfoFormat("Tag {0} does not exist to disassociate - doing nothing", title);
                }

                transactionScope.Complete();
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// Dissociates the tag from the Incident ticket.
        /// </summary>
        /// <param name="ticketId">The Incident ticket identifier.</param>
        /// <param name="tagId">The tag identifier.</param>
        public void DisassociateTag(string ticketId, int tagId)
        {
            Log.TraceBegin();
            if (ticketId == null)
            {
                throw new ArgumentNullException("ticketId");
            }

            // Zero and negative ids are rejected before any lookup.
            if (tagId <= 0)
            {
                throw new ArgumentNullException("tagId");
            }

            using (var transactionScope = new TransactionScope())
            {
                // A missing ticket throws NotFoundException, and the scope is disposed without
                // Complete.
                var ticket = TicketProvider.GetIncidentTicketData(ticketId, true);
                if (ticket == null)
                {
                    throw new NotFoundException(string.Format(CultureInfo.InvariantCulture, StringResources.Error_TicketNotFound, ticketId));
                }

                var tag = TagDataProvider.GetSpecific(tagId).FirstOrDefault();

                // Input check
                if (tag != null)
                {
                    var dbTicketTagData = TicketTagDataWrapper.GetTicketTagAssociation(ticket.IncidentTicketId, tag.TagId);

                    // A missing link only logs a warning. No message is published, but the
                    // ticket's update date is still refreshed below.
                    if (dbTicketTagData == null)
                    {
                        Log.Warn("Tag Assocation cannot be deleted because it is already deleted.");
                    }
                    else
                    {
                        TicketTagDataWrapper.Delete(dbTicketTagData.IncidentTicketId, dbTicketTagData.TagId);

                        // ElementId carries the ticket id exactly as the caller passed it.
                        // OldValue takes a snapshot of the tag so that consumers can tell which
                        // tag was removed.
                        var queueContent = new OperationMessageContent<object>
                        {
                            Operation = ResourceOperation.Delete,
                            ElementId = ticketId,
                            ElementType = TicketTagAssociationTypeName,
                            ElementSource = "ticket",
                            UserId = Principal.Identity.GetUserInfoId(),
                            OldValue = new TagData { TagId = tagId, Title = tag.Title, TagGroupId = tag.TagGroupId }
                        };

                        Messenger.Publish("Ticket.Association.Tag.Deleted", queueContent);
                    }

                    // This runs whenever the tag exists, whether or not a link was actually
                    // removed.
                    TicketProvider.SetTicketUpdateDate(ticket);
                }
                else
                {
                    Log.InfoFormat("Tag {0} does not exist to disassociate - doing nothing", tagId);
                }

                transactionScope.Complete();
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// Gets the associated tags.
        /// </summary>
        /// <param name="ticketId">The Incident ticket identifier.</param>
        /// <returns>Returns the associated tags.</returns>
        public IEnumerable<TagModel> GetAssociatedTags(string ticketId)
        {
            Log.TraceBegin();

            if (ticketId == null)
            {
                throw new ArgumentNullException("ticketId");
            }

            // Unlike the association paths, this lookup runs outside any transaction. An unknown
            // ticket throws NotFoundException.
            var incidentTicketData = TicketProvider.GetIncidentTicketData(ticketId, false);
            if (incidentTicketData == null)
            {
                throw new NotFoundException(string.Format(CultureInfo.InvariantCulture, StringResources.Error_TicketNotFound, ticketId));
            }

            var tags = GetTagsByTicket(incidentTicketData);

            Log.TraceEnd();

            return tags;
        }

        /// <summary>
        /// Gets the associated tags for multiple tickets.
        /// </summary>
        /// <param name="ticketIds">The ticket identifiers.</param>
        /// <returns>Returns the associated tags.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "The code is compact and more readable in one place")]
        public IDictionary<string, TagModel[]> GetAssociatedTags(IEnumerable<string> ticketIds)
        {
            Log.TraceBegin();

            if (ticketIds == null)
            {
                throw new ArgumentNullException("ticketIds");
            }

            var result = new Dictionary<string, TagModel[]>();
            // An empty input returns an empty dictionary without calling any provider.
            if (ticketIds.Any())
            {
                foreach (var ticketId in ticketIds)
                {
                    // Every requested id starts with an empty array, so tickets without tags still
                    // appear in the result. A repeated id makes Dictionary.Add throw
                    // ArgumentException.
                    result.Add(ticketId, new TagModel[0]);
                }

                // Requested ids are resolved through the ticket provider, and only the TicketId
                // values of the returned tickets are used to look up mapping rows.
                var ticketIdsForDb = TicketProvider.GetTickets(ticketIds, null, string.Empty).Results.Select(ticket => ticket.TicketId).ToArray();
                var ticketTagDataWrappers = TicketTagDataWrapper.GetByPrefixedTicketIds(ticketIdsForDb);
                var tagIds = ticketTagDataWrappers.Select(ticketTagData => ticketTagData.TagId).Distinct();
                var tags = new List<TagModel>();
                // Tags for all distinct ids are fetched in one call and sorted by title before the
                // join.
                if (tagIds.Any())
                {
                    tags = TagDataProvider.GetSpecific(tagIds.ToArray()).Select(data => data.ToModel()).OrderBy(tag => tag.Title, StringComparer.CurrentCultureIgnoreCase).ToList();
                }

                // Join keeps the order of its outer sequence, and GroupBy keeps the order of
                // elements within each group, so each ticket's tags stay sorted by title. A ticket
                // linked to vpn and email yields [email, vpn]. Mapping rows whose tag id is not
                // returned are dropped by the inner join.
                var ticketAndTagData = tags.Join(ticketTagDataWrappers, tag => tag.TagId, ticketTagData => ticketTagData.TagId, (tag, ticketTagData) => new { ticketTagData.TicketId, Tag = tag }).GroupBy(ticketTag => ticketTag.TicketId, ticketTag => ticketTag.Tag);

                foreach (var ticketTagGrouping in ticketAndTagData)
                {
                    // The indexer replaces the empty placeholder, or adds a new key when a
                    // mapping's TicketId is not among the requested ids.
                    result[ticketTagGrouping.Key] = ticketTagGrouping.ToArray();
                }
            }

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Validate the tag title.
        /// </summary>
        /// <param name="tagTitle">The tag title.</param>
        private static void ValidateTagTitle(string tagTitle)
        {
            // Input check
            if (string.IsNullOrEmpty(tagTitle))
            {
                // Null and empty titles fail here. A whitespace-only title passes this check but
                // fails the pattern below.
                throw new ArgumentNullException(StringResources.Error_MissingTagTitle);
            }

            // Fifty characters is the longest title accepted.
            if (tagTitle.Length > 50)
            {
                throw new FormatException(StringResources.Error_TagLength);
            }

            // The pattern accepts only titles with no whitespace at all: help-desk passes, while
            // help desk throws FormatException.
            var regexInput = @"^\S*$";
            var regexExpression = new System.Text.RegularExpressions.Regex(regexInput);
            if (!regexExpression.IsMatch(tagTitle))
            {
                throw new FormatException(StringResources.Error_InvalidTag);
            }
        }

        private IEnumerable<TagModel> GetTagsByTicket(IncidentTicketData incidentTicketData)
        {
            var tags = TicketTagDataWrapper.GetByTicketId(incidentTicketData.IncidentTicketId).Select(t => t.TagId).ToArray();
            var tagsInfo = new List<TagModel>();
            // With no mapping rows, the tag store is not queried and an empty list is returned.
            if (tags.Length != 0)
            {
                tagsInfo = TagDataProvider.GetSpecific(tags).Select(data => data.ToModel()).OrderBy(tag => tag.Title, StringComparer.CurrentCultureIgnoreCase).ToList();
            }

            return tagsInfo;
        }

        private TagModel AssociateTag(string ticketId, TagModel tag, bool isUserDefinedTag)
        {
            Log.TraceBegin();

            if (ticketId == null)
            {
                throw new ArgumentNullException("ticketId");
            }

            // Input check
            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }

            // At least one identifier is needed. When both are given, the id wins and the title is
            // ignored.
            if (tag.TagId == null && string.IsNullOrWhiteSpace(tag.Title))
            {
                throw new ArgumentException("tag must have a tag id or title specified");
            }

            TagModel returnedTagData = null;

            using (var transactionScope = new TransactionScope())
            {
                // The ticket is looked up inside the scope, so a missing ticket throws before
                // anything is written.
                var ticket = TicketProvider.GetIncidentTicketData(ticketId, true);
                if (ticket == null)
                {
                    throw new NotFoundException(string.Format(CultureInfo.CurrentCulture, StringResources.Error_TicketNotFound, ticketId));
                }

                TagData tagData;
                if (tag.TagId != null)
                {
                    // Input check to check if tag exists or not.
                    tagData = TagDataProvider.GetSpecific(tag.TagId.Value).FirstOrDefault();
                    if (tagData == null)
                    {
                        throw new NotFoundException(string.Format(CultureInfo.CurrentCulture, StringResources.Error_TagNotFound, tag.TagId));
                    }

                    returnedTagData = tagData.ToModel();
                }
                else
                {
                    // GetOrCreateTag's own TransactionScope joins this ambient transaction, so a
                    // tag it inserts is rolled back if a later step here throws.
                    tagData = GetOrCreateTag(tag, isUserDefinedTag);
                    returnedTagData = tagData.ToModel();
                }

                // Input check if tag and ticket are not already associated
                if (TicketTagDataWrapper.GetTicketTagAssociation(ticket.IncidentTicketId, tagData.TagId) != null)
                {
                    throw new InvalidInputException(StringResources.Error_DuplicateTag);
                }

                var ticketTagData = new TicketTagData()
                {
                    IncidentTicketId = ticket.IncidentTicketId,
                    TagId = tagData.TagId
                };

                TicketTagDataWrapper.Insert(ticketTagData);

                // NewValue is built from the stored tag data rather than from the request, so a
                // request that gives only an id still publishes the tag's title and group.
                var queueContent = new OperationMessageContent<object>
                {
                    Operation = ResourceOperation.Create,
                    ElementId = ticketId,
                    ElementType = TicketTagAssociationTypeName,
                    ElementSource = "ticket",
                    UserId = Principal.Identity.GetUserInfoId(),
                    NewValue = new TagData { TagId = tagData.TagId, Title = tagData.Title, TagGroupId = tagData.TagGroupId }
                };

                Messenger.Publish("Ticket.Association.Tag.Created", queueContent);

                // The ticket's update date is refreshed before Complete, so it commits together
                // with the new link.
                TicketProvider.SetTicketUpdateDate(ticket);

                transactionScope.Complete();
            }

            Log.TraceEnd();

            return returnedTagData;
        }

        private TagData GetOrCreateTag(TagModel tag, bool isUserDefinedTag)
        {
            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }

            // The configuration is read on every call, even when the title already exists and the
            // setting is not needed.
            var tagConfigurationObject = ConfigurationProvider.ReadConfiguration<TagConfiguration>();

            ValidateTagTitle(tag.Title);

            TagData tagData;
            using (var transactionScope = new TransactionScope())
            {
                // An existing tag is returned as found, regardless of the requested group or of
                // either permission check.
                tagData = TagDataProvider.GetByTitle(tag.Title, true);
                if (tagData == null)
                {
                    if (isUserDefinedTag)
                    {
                        //Check Configuration for isUserDefinedTag
                        if (tagConfigurationObject.IsUserDefinedTagEnabled ?? false)
                        {
                            // User-defined tags are created without a group, and any TagGroupId on
                            // the request is not used.
                            tagData = new TagData
                            {
                                Title = tag.Title
                            };
                        }
                        else
                        {
                            throw new InvalidInputException(StringResources.Error_UserDefinedTagDisabled);
                        }
                    }
                    else if (Principal.HasClaim("SystemAdmin", "true"))
                    {
                        tagData = new TagData
                        {
                            Title = tag.Title,
                            TagGroupId = tag.TagGroupId
                        };
                    }
                    else
                    {
                        throw new SecurityException("User does not have permission to create a predefined tag.");
                    }

                    // The method returns the same TagData instance that is passed to Insert.
                    TagDataProvider.Insert(tagData);
                }

                transactionScope.Complete();
            }

            return tagData;
        }
    }
}
