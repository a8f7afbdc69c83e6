/*
 * Serves HTTP endpoints for tags, tag groups and the tag configuration by handing each request to
 * an injected provider. Each action brackets its work with trace logging and rejects a missing
 * body with ArgumentNullException. Some actions first ask the security provider to authorize the
 * caller. The provider's result is then wrapped in an already-completed Task. Tag calls go to the
 * tag provider, group calls to the tag-group provider, and configuration calls to the
 * configuration provider, which the update action uses as read, merge, then write.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using log4net;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Configuration.Providers;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi.Controllers;
using Dratavo.HelpDesk.Framework.RestApi.ModelBinders;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.AccessControl.Providers;
using Dratavo.HelpDesk.Framework.SelfHost.Swagger;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Ticket.RestApi.Providers;

namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Controllers
{
    /// <summary>
    /// "Tags" service controller.
    /// Defines methods which can be invooked by the infrastructure.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "This CA error is being applied incorrectly")]
    [LicenseAuthorize(LicenseStatus.Enabled)]
    [RoutePrefix("")]
    [Authorize]
    public class TicketTagsController : BasicController, ITicketTagsService
    {
        /// <summary>
        /// One static logger, named after this controller type, is shared by every instance and
        /// request.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(TicketTagsController));

        /// <summary>
        /// Constructor.
        /// </summary>
        public TicketTagsController(ITagProvider tagProvider, ITagGroupProvider tagGroupProvider, ITicketProvider ticketProvider, IConfigurationProvider configurationProvider, ISecurityProvider<TagModel> securityProvider)
        {
            // Dependencies are stored without null checks, so a missing provider only shows up
            // when an action dereferences it.
            TagProvider = tagProvider;
            TagGroupProvider = tagGroupProvider;
            TicketProvider = ticketProvider;
            ConfigurationProvider = configurationProvider;
            SecurityProvider = securityProvider;
        }

        #region Properties

        /// <summary>
        /// Private properties keep the injected services for the lifetime of this controller
        /// instance; nothing outside the class can replace them.
        /// </summary>
        private ITagProvider TagProvider { get; set; }
        private ITagGroupProvider TagGroupProvider { get; set; }
        private ITicketProvider TicketProvider { get; set; }
        private IConfigurationProvider ConfigurationProvider { get; set; }
        private ISecurityProvider<TagModel> SecurityProvider { get; set; }

        #endregion

        #region Tags

        /// <summary>
        /// Queries information for all Tags
        /// </summary>
        /// <param name="searchText">Term to be searched for</param>
        /// <returns>ITagModel object.</returns>
        [Route("tags")]
        [HttpGet]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Necessary for returning value model")]
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Necessary for supporting empty search text")]
        public Task<IEnumerable<TagModel>> GetTags([ModelBinder(typeof(WhitespaceStringModelBinder))]string searchText = null)
        {
            // TraceBegin and TraceEnd are not in a try/finally, so when the provider throws, only
            // the begin trace is written.
            Log.TraceBegin();

            // searchText arrives through WhitespaceStringModelBinder and is null when the query
            // string omits it; the value is passed on unchanged and the provider decides how to
            // filter.
            var result = TagProvider.GetTags(searchText);

            Log.TraceEnd();

            // Task.FromResult returns a task that is already complete, so the provider call runs
            // synchronously on the request thread before the task is returned.
            return Task.FromResult(result);
        }

        /// <summary>
        /// Method to Create Tag
        /// </summary>
        /// <param name="tag">The tag to be created</param>
        /// <returns>ITagModel object.</returns>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Necessary for supporting empty search text")]
        [Route("tags")]
        [HttpPost]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Necessary for returning value model")]
        [LicenseAuthorize]
        public Task<TagModel> CreateTag([FromBody]TagModel tag)
        {
            Log.TraceBegin();

            // A missing or unreadable request body binds as null, and the method stops here before
            // the provider is called.
            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }

            // Title may be null even on a non-null model, so "[null]" is substituted to keep the
            // log line readable.
            Log.DebugFormat("Creating tag {0}", tag.Title ?? "[null]");
            var result = TagProvider.CreateTag(tag);

            Log.TraceEnd();

            return Task.FromResult(result);
        }

        /// <summary>
        /// Method to Update Tag
        /// </summary>
        /// <param name="id">The tag id.</param>
        /// <param name="tag">The updated tag</param>
        /// <returns>ITagModel object.</returns>
        [Route("tags/{id}")]
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Necessary for supporting empty search text")]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Necessary for returning value model")]
        [HttpPut]
        [LicenseAuthorize]
        public Task<TagModel> UpdateTag(int id, [FromBody]TagModel tag)
        {
            Log.TraceBegin();

            // Authorization runs before the null check, so EnsureCan receives the body as bound,
            // possibly null, together with the action name "UpdateTag" and resource type "Tag".
            SecurityProvider.EnsureCan("UpdateTag", User.Identity as System.Security.Claims.ClaimsIdentity, "Tag", tag);

            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }

            Log.DebugFormat("Updating tag {0}", id);
            // The route id and the body are passed separately; whatever id the body carries is
            // left for the provider to reconcile.
            var result = TagProvider.UpdateTag(id, tag);

            Log.TraceEnd();

            return Task.FromResult(result);
        }

        /// <summary>
        /// Method to Delete Tag
        /// </summary>
        /// <param name="id">The tag id.</param>
        [HttpDelete]
        [LicenseAuthorize]
        [ClaimAuthorize("SystemAdmin", "true")]
        [Route("tags/{id}")]
        public Task DeleteTag(int id)
        {
            Log.TraceBegin();

            // The route already requires a SystemAdmin claim of "true"; EnsureCan adds a second
            // check, passing string.Empty because no tag object is loaded before deletion.
            SecurityProvider.EnsureCan("DeleteTag", User.Identity as System.Security.Claims.ClaimsIdentity, "Tag", string.Empty);
            Log.DebugFormat("Deleting tag {0}", id);
            // No result is read back; a failure can only surface as an exception from the
            // provider.
            TagProvider.DeleteTag(id);

            Log.TraceEnd();

            // FromResult(0) produces a completed Task<int>, which is returned as a plain Task to
            // signal completion with no body.
            return Task.FromResult(0);
        }

        /// <summary>
        /// Method to get a list of tags associated with a ticket.
        /// </summary>
        /// <param name="ticketId">The ticket id.</param>
        /// <returns>http messsage content body of list of tags associated.</returns>
        [Route("{ticketId}/tags")]
        [HttpGet]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Necessary for returning value model")]
        public Task<IEnumerable<TagModel>> GetAssociatedTags(string ticketId)
        {
            Log.TraceBegin();

            // ticketId is a string route segment matched by "{ticketId}/tags" under the empty
            // route prefix, and it reaches the provider without validation.
            Log.DebugFormat("Getting tags associated with ticket {0}", ticketId ?? "[null]");
            var result = TagProvider.GetAssociatedTags(ticketId);

            Log.TraceEnd();

            return Task.FromResult(result);
        }

        /// <summary>
        /// Method to get a list of tags associated with a set of tickets.
        /// </summary>
        /// <param name="ticketIds">The ticket ids.</param>
        /// <returns>http messsage content body of list of tags associated.</returns>
        [Route("tags/associations")]
        [HttpPost]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Necessary for returning value model")]
        public Task<IDictionary<string, TagModel[]>> GetTagAssociations([FromBody] IEnumerable<string> ticketIds)
        {
            Log.TraceBegin();

            // The IsDebugEnabled guard keeps Count() from enumerating the posted id list when
            // debug logging is off. With debug on, a null body makes Count() throw
            // ArgumentNullException before the provider is called.
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Getting tags associated with ticket {0}", ticketIds.Count());
            }

            // This overload takes the whole id sequence and returns a dictionary keyed by ticket
            // id string, each value being that ticket's array of tags. POST is used so the id list
            // travels in the body.
            var result = TagProvider.GetAssociatedTags(ticketIds);

            Log.TraceEnd();

            return Task.FromResult(result);
        }

        /// <summary>
        /// Associate a tag to a ticket.
        /// </summary>
        /// <param name="ticketId">The ticket id.</param>
        /// <param name="tag">The tag object.</param>
        /// <returns>The created tag</returns>
        [LicenseAuthorize]
        [Route("{ticketId}/tags")]
        [HttpPost]
        public Task<TagModel> AssociateTag(string ticketId, TagModel tag)
        {
            Log.TraceBegin();

            // IsNullOrWhiteSpace rejects null, "" and all-whitespace ids such as "  ", and each
            // case is reported as ArgumentNullException.
            if (string.IsNullOrWhiteSpace(ticketId))
            {
                throw new ArgumentNullException("ticketId");
            }

            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }

            // Unlike CreateTag, Title is logged without the "[null]" substitution.
            Log.DebugFormat("Associating tag {0} with ticket {1}", tag.Title, ticketId);
            // The tag returned by the provider is sent back to the caller, as the method's
            // documentation describes.
            var result = TagProvider.AssociateTag(ticketId, tag);

            Log.TraceEnd();

            return Task.FromResult(result);
        }

        /// <summary>
        /// Dissociate a tag from a ticket.
        /// </summary>
        /// <param name="ticketId">The ticket id.</param>
        /// <param name="tagId">The tag id.</param>
        /// <returns>null</returns>
        [LicenseAuthorize]
        [Route("{ticketId}/tags/{tagId}")]
        [HttpDelete]
        public Task DisassociateTag(string ticketId, int tagId)
        {
            Log.TraceBegin();

            // No id is validated here; a null ticketId is logged as "[null]" and still passed to
            // the provider.
            Log.DebugFormat("Dissociating tag {0} from ticket {1}", tagId, ticketId ?? "[null]");
            TagProvider.DisassociateTag(ticketId, tagId);

            Log.TraceEnd();

            // Completes with no response value, the same way DeleteTag does.
            return Task.FromResult(0);
        }

        #endregion

        #region Tag Groups

        /// <summary>
        /// Method to Create tag group
        /// </summary>
        /// <param name="tagGroup">The TagGroup</param>
        /// <returns>ITagGroupModel object.</returns>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Necessary for returning value model")]
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Necessary for supporting empty search text")]
        [Route("tags/groups")]
        [HttpPost]
        [LicenseAuthorize]
        public Task<TagGroupModel> CreateTagGroup([FromBody]TagGroupModel tagGroup)
        {
            Log.TraceBegin();
            // Authorization comes before validation, so a caller without permission is refused
            // even when the body is missing.
            SecurityProvider.EnsureCan("CreateTagGroup", User.Identity as System.Security.Claims.ClaimsIdentity, "TagGroup", string.Empty);

            if (tagGroup == null)
            {
                throw new ArgumentNullException("tagGroup");
            }

            Log.DebugFormat("Creating group {0}", tagGroup.Title ?? "[null]");
            // Only Title is taken from the body; any other fields the posted group carries are not
            // forwarded.
            var result = TagGroupProvider.CreateTagGroup(tagGroup.Title);

            Log.TraceEnd();

            return Task.FromResult(result);
        }

        /// <summary>
        /// Method to Get Tag Groups
        /// </summary>
        /// <returns>ITagGroupModel object.</returns>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Necessary for returning value model")]
        [Route("tags/groups")]
        [HttpGet]
        public Task<IEnumerable<TagGroupModel>> GetTagGroups()
        {
            Log.TraceBegin();

            // Returns every group from the provider with no filter and no EnsureCan call, so any
            // authorized, licensed caller can list them.
            var result = TagGroupProvider.GetTagGroups();

            Log.TraceEnd();

            return Task.FromResult(result);
        }

        /// <summary>
        /// Method to Update a Tag Group.
        /// </summary>
        /// <param name="id">the record id in the database to be updated</param>
        /// <param name="tagGroup">The TagGroup</param>
        /// <returns>ITagGroupModel object.</returns>
        [LicenseAuthorize]
        [Route("tags/groups/{id}")]
        [HttpPut]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Necessary for returning value model")]
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Necessary for supporting empty search text")]
        public Task<TagGroupModel> UpdateTagGroup(int id, [FromBody]TagGroupModel tagGroup)
        {
            Log.TraceBegin();
            // Same order as creation: permission for "UpdateTagGroup" is checked first, then the
            // body.
            SecurityProvider.EnsureCan("UpdateTagGroup", User.Identity as System.Security.Claims.ClaimsIdentity, "TagGroup", string.Empty);

            if (tagGroup == null)
            {
                throw new ArgumentNullException("tagGroup");
            }

            Log.DebugFormat("Updating group {0}", id);
            // The route id selects the record and only the body's Title is applied to it.
            var result = TagGroupProvider.UpdateTagGroup(id, tagGroup.Title);

            Log.TraceEnd();

            return Task.FromResult(result);
        }

        /// <summary>
        /// Method to Delete a Tag Group
        /// </summary>
        /// <param name="id">the record id in the database to be deleted</param>
        [HttpDelete]
        [Route("tags/groups/{id}")]
        [LicenseAuthorize]
        public Task DeleteTagGroup(int id)
        {
            Log.TraceBegin();
            // No object is loaded before the check, so string.Empty is passed as the resource, as
            // in DeleteTag.
            SecurityProvider.EnsureCan("DeleteTagGroup", User.Identity as System.Security.Claims.ClaimsIdentity, "TagGroup", string.Empty);

            Log.DebugFormat("Deleting tag group {0}", id);
            TagGroupProvider.DeleteTagGroup(id);

            Log.TraceEnd();

            return Task.FromResult(0);
        }

        #endregion

        #region Tag Configuration

        /// <summary>
        /// Update the tag configuration.
        /// </summary>
        /// <param name="tagConfig">The tag configuration.</param>
        /// <returns>The updated configuration.</returns>
        [LicenseAuthorize]
        [Route("config/tag")]
        [HttpPut]
        [HttpHeader(Name = "hd-group-id", Required = false, ValidWithFeatureToggleId = "Groups")]
        public Task<TagConfiguration> UpdateTagConfiguration(TagConfiguration tagConfig)
        {
            Log.TraceBegin();
            // The check runs before the body is validated, using the resource type "TagConfig".
            SecurityProvider.EnsureCan("UpdateTagConfiguration", User.Identity as System.Security.Claims.ClaimsIdentity, "TagConfig", string.Empty);

            if (tagConfig == null)
            {
                throw new ArgumentNullException("tagConfig");
            }

            // The stored configuration is read first so that settings absent from the request keep
            // their current values.
            var existingTagConfig = ConfigurationProvider.ReadConfiguration<TagConfiguration>();

            // Each nullable flag acts as an optional patch: null leaves the stored value alone.
            // For example, stored {required=true, enabled=false} with body {required=null,
            // enabled=true} becomes {true, true}.
            if (tagConfig.IsPreDefinedTagRequired.HasValue)
            {
                existingTagConfig.IsPreDefinedTagRequired = tagConfig.IsPreDefinedTagRequired;
            }

            if (tagConfig.IsUserDefinedTagEnabled.HasValue)
            {
                existingTagConfig.IsUserDefinedTagEnabled = tagConfig.IsUserDefinedTagEnabled;
            }

            // The merged object is written back, and whatever the provider returns is sent to the
            // caller instead of the request body.
            var updatedConfig = ConfigurationProvider.UpdateConfiguration(existingTagConfig);

            Log.TraceEnd();

            return Task.FromResult(updatedConfig);
        }

        /// <summary>
        /// Queries information for the active tag configuration.
        /// </summary>
        /// <returns>The tag configuration.</returns>
        [HttpGet]
        [Route("config/tag")]
        [HttpHeader(Name = "hd-group-id", Required = false, ValidWithFeatureToggleId = "Groups")]
        public Task<TagConfiguration> GetTagConfiguration()
        {
            Log.TraceBegin();

            // Reads the current configuration with no EnsureCan call, unlike the update action;
            // the hd-group-id header declared above is not read in this method body.
            var result = ConfigurationProvider.ReadConfiguration<TagConfiguration>();

            Log.TraceEnd();

            return Task.FromResult(result);
        }
        #endregion
    }
}
