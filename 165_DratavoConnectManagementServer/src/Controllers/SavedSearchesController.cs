using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

using NSwag.Annotations;

using Serilog;

using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.SavedSearches;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.SavedSearch;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Each action gates on the saved search permission with a different function right: Read for
    /// listing, Add for create, Edit for update and Delete for removal. Moving an action to another
    /// verb or route without changing its attribute would leave it under the wrong right.
    /// </summary>
    public class SavedSearchesController : BaseApiController
    {
        /// <summary>
        /// The logger is tagged with this controller's type, so entries from this class can be
        /// filtered by source.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The service is supplied by dependency injection and held for the controller's lifetime;
        /// each call passes the base controller's DatabaseContext, so the service works in the
        /// context of the current request.
        /// </summary>
        public SavedSearchesController(ISavedSearchesService savedSearchesService)
        {
            SavedSearchesService = savedSearchesService;
        }

        private ISavedSearchesService SavedSearchesService { get; }

        /// <summary>
        /// REST call to get saved searches by type.
        /// </summary>
        /// <param name="searchType">Type of saved searches to retrieve</param>
        /// <param name="take">Number of searches to retrieve</param>
        /// <returns>
        ///   <br />
        /// Response Code | Description | Response Body
        /// -- | -- | --
        /// 200 | On success, return saved searches | <see cref="IEnumerable&lt;SavedSearchView&gt;" />
        /// 400 | Bad requests on request parameter or model validation error. | 
        /// 500 | Internal system errors. | <see cref="ErrorView"/>
        ///   <br />
        /// </returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<SavedSearchView>), Description = "On success, return saved searches")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/saved-search")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.SavedSearches, FunctionPermissions.Read)]
        public async Task<IActionResult> GetSavedSearchesAsync([FromQuery] SavedSearchType searchType, [FromQuery] int take = 100)
        {
            // The take value goes to the service unchanged; a caller who omits it gets 100, and
            // zero or negative values are not checked here.
            var databaseView = await SavedSearchesService.GetSavedSearchesAsync(DatabaseContext, searchType, take);

            return Ok(databaseView);
        }

        /// <summary>
        /// REST call to save a search
        /// </summary>
        /// <param name="savedSearchView">Search info</param>
        /// <returns>
        ///   <br />
        /// Response Code | Description | Response Body
        /// -- | -- | --
        /// 200 | Return OK on success |
        /// 400 | Bad requests on request parameter or model validation error. | 
        /// 500 | Internal system errors. | <see cref="ErrorView"/>
        ///   <br />
        /// </returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/saved-search")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.SavedSearches, FunctionPermissions.Create)]
        public async Task<IActionResult> CreateSavedSearchAsync([FromBody] InputSavedSearchView savedSearchView)
        {
            // The body goes to the service as bound, and no id is returned to the caller, so a
            // client must list the searches again to learn the new search's id.
            await SavedSearchesService.CreateSavedSearchAsync(DatabaseContext, savedSearchView);
            return Ok();
        }

        /// <summary>
        /// REST call to remove a saved search
        /// </summary>
        /// <param name="searchId">Search ID</param>
        /// <returns>
        ///   <br />
        /// Response Code | Description | Response Body
        /// -- | -- | --
        /// 200 | Return OK on success |
        /// 400 | Bad requests on request parameter or model validation error. | 
        /// 500 | Internal system errors. | <see cref="ErrorView"/>
        ///   <br />
        /// </returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/saved-search/{Id:int}")]
        [HttpDelete]
        [ConnectAuthorize(PermissionTypes.SavedSearches, FunctionPermissions.Delete)]
        public async Task<IActionResult> DeleteSavedSearchAsync([FromRoute(Name = "Id")] int searchId)
        {
            // Only the route's integer id reaches the service; the route constraint {Id:int} means
            // a non-integer id never matches this action, so it gets no handler here rather than a
            // model binding error.
            await SavedSearchesService.DeleteSavedSearchAsync(DatabaseContext, searchId);
            return Ok();
        }

        /// <summary>
        /// REST call to update a saved search
        /// </summary>
        /// <param name="searchId">Search ID</param>
        /// <param name="savedSearchView">Saved Search View</param>
        /// <returns>
        ///   <br />
        /// Response Code | Description | Response Body
        /// -- | -- | --
        /// 200 | Return OK on success |
        /// 400 | Bad requests on request parameter or model validation error. | 
        /// 500 | Internal system errors. | <see cref="ErrorView"/>
        ///   <br />
        /// </returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/saved-search/{Id:int}")]
        [HttpPut]
        [ConnectAuthorize(PermissionTypes.SavedSearches, FunctionPermissions.Update)]
        public async Task<IActionResult> UpdateSavedSearchAsync([FromRoute(Name = "Id")] int searchId, [FromBody] InputSavedSearchView savedSearchView)
        {
            // The route id is passed separately from the body, so the id that is updated is the
            // one in the URL, whatever the body holds.
            await SavedSearchesService.UpdateSavedSearchAsync(DatabaseContext, savedSearchView, searchId);
            return Ok();
        }
    }
}
