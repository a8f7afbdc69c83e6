/*
 * Exposes HTTP endpoints that read, create, update, rename, delete, suspend and activate rules,
 * each guarded by ConnectAuthorize permission attributes. Read endpoints build a RuleQuery from
 * route, query or body values and pass it to RulesService2.QueryRules, together with an optional
 * filter and optional rule types. GetRules and GetDeviceRules then order the result in memory with
 * SortRules. Creation and update run in a fixed order: RulesService builds or changes the rule
 * first, and the rule it returns is then handed to RulesService2.CreateFromLegacyRuleAsync.
 * Deletion runs RuleDeletionService first and passes both the requested ids and its result to
 * RulesService2, while DatabaseContext and TokenUser come from the base controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// API controller for the rules endpoints; it keeps no per-request state of its own beyond the
    /// three injected services and the static logger.
    /// </summary>
    public class RulesController : BaseApiController
    {
        /// <summary>
        /// Service used here to fetch a single rule, to create, update and rename rules, and to
        /// start the auto-enrollment schedule.
        /// </summary>
        private IRulesService RulesService { get; }
        /// <summary>
        /// Service used for every list query, for last-fired info and the read-only check, for
        /// mirroring created or updated rules, for deletion follow-up and for changing a rule's
        /// active state.
        /// </summary>
        private IRulesService2 RulesService2 { get; }
        /// <summary>
        /// Service that performs the deletion step of DeleteRules and reports which ids it deleted.
        /// </summary>
        private IRuleDeletionService RuleDeletionService { get; }

        /// <summary>
        /// Stores the injected services as they are given; no null checks are made, so a missing
        /// registration surfaces only when an endpoint uses that service.
        /// </summary>
        public RulesController(IRulesService rulesService, IRulesService2 rulesService2, IRuleDeletionService ruleDeletionService)
        {
            RulesService = rulesService;
            RulesService2 = rulesService2;
            RuleDeletionService = ruleDeletionService;
        }

        /// <summary>
        /// Gets all rules. Only includes those rules of types that the authenticated user has permissions to view. e.g. if they only have permission to view enrollment rules, then these will be the only rules included.
        /// </summary>
        [ConnectAuthorize(new[] { PermissionTypes.DataCollectionRules, PermissionTypes.ActionRules, PermissionTypes.ComplianceRules, PermissionTypes.EnrollmentRules, PermissionTypes.AutomationRules }, FunctionPermissions.Read)]
        [Route("api/rules")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(IEnumerable<RuleView>), Description = "On success, return list of rules")]
        [SwaggerResponse(System.Net.HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to read any rule types")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        public async Task<IActionResult> GetRules([FromBody] RuleSearchView ruleSearchView, CancellationToken token = default)
        {
            // Both hierarchy searches are turned off for this listing; every other RuleQuery field
            // keeps its default.
            RuleQuery ruleQuery = new RuleQuery
            {
                searchUpGroupHierarchy = false,
                searchUpTypeHierarchy = false
            };
            // A missing body is replaced by a default RuleSearchView, so the filter, rule types,
            // sort and paging values all come from that type's defaults instead of causing a null
            // dereference below.
            if (ruleSearchView == null)
            {
                ruleSearchView = new RuleSearchView();
            }

            // The flags deviceDeleted and isDependencyCheck are passed as false, and the
            // cancellation token is forwarded so the database query itself can stop when the
            // client goes away.
            var rules = await RulesService2.QueryRules(
                    DatabaseContext,
                    ruleSearchView.Query,
                    ruleQuery,
                    ruleSearchView.RuleTypes,
                    deviceDeleted: false,
                    isDependencyCheck: false,
                    token);

            // The count is taken before sorting and paging so the header reports every match, not
            // the page size; for example 45 matches with Skip 40 and Take 20 returns 5 items with
            // total-count 45.
            var totalCount = rules.Count;
            // Checks between the in-memory steps let an abandoned request stop by throwing
            // OperationCanceledException instead of finishing work nobody will read.
            token.ThrowIfCancellationRequested();
            // Sorting must come before Skip and Take so that consecutive pages are cut from one
            // consistent ordering. An unknown SortProperty makes SortRules throw
            // InvalidArgumentException, which ends the request.
            rules = SortRules(rules, ruleSearchView.SortProperty, ruleSearchView.SortAsc);
            token.ThrowIfCancellationRequested();
            // LINQ paging: a Skip past the end yields an empty page, a negative Skip acts as zero,
            // and a Take of zero or less yields no items.
            rules = rules.Skip(ruleSearchView.Skip).Take(ruleSearchView.Take).ToList();
            token.ThrowIfCancellationRequested();
            // Only Items and TotalCount of the wrapper are used; the count goes out as a header
            // and the items as the body.
            var ruleList = new PaginatedItems<RuleView>
            {
                Items = rules,
                TotalCount = totalCount
            };

            // Clients read the total from the total-count header, because the response body is
            // only the bare list of the current page.
            Response.Headers.Add("total-count", ruleList.TotalCount.ToString());
            return Ok(ruleList.Items);
        }

        /// <summary>
        /// Get a single rule wrapper containing a single concrete rule by rule id.
        /// </summary>
        [ConnectAuthorize(new[] { PermissionTypes.DataCollectionRules, PermissionTypes.ActionRules, PermissionTypes.ComplianceRules, PermissionTypes.EnrollmentRules, PermissionTypes.AutomationRules }, FunctionPermissions.Read)]
        [Route("api/rules/{ruleId:int}")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(InputRuleWrapperView), Description = "On success, return rule wrapper containing one of the concrete rules")]
        [SwaggerResponse(System.Net.HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to read the rule type for the rule with the given ID")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid rule id.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpGet]
        public async Task<IActionResult> GetRuleById([FromRoute(Name = "ruleId")]int ruleId)
        {
            // Loads the rule wrapper through RulesService; this is the object that is modified
            // below and returned.
            var rule = await RulesService.GetRuleById(DatabaseContext, ruleId);
            // Sensitive values are stripped before any other step, so nothing added or returned
            // afterwards carries them.
            MaskPasswordHelper.Remove_SensitiveInformation(rule);
            // GetRuleInfo is synchronous and may return null, in which case LastRuleFiredDate
            // keeps whatever RulesService put there.
            var ruleInfo = RulesService2.GetRuleInfo(ruleId);
            if (ruleInfo != null)
            {
                rule.LastRuleFiredDate = ruleInfo.lastFired;
            }
            // ReadOnly is the negation of GetRuleIsAllowed, so a rule the user may read but is not
            // allowed to change is still returned, just marked read-only rather than refused.
            rule.ReadOnly = !(await RulesService2.GetRuleIsAllowed(DatabaseContext, ruleId));


            return Ok(rule);
        }

        /// <summary>
        /// Get rules associated with a device.
        /// </summary>
        [ConnectAuthorize(new[] { PermissionTypes.DataCollectionRules, PermissionTypes.ActionRules, PermissionTypes.ComplianceRules, PermissionTypes.EnrollmentRules, PermissionTypes.AutomationRules }, FunctionPermissions.Read)]
        [Route("api/rules/devices")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(IEnumerable<RuleView>), Description = "On success, return list of rules")]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null device id")]
        [SwaggerResponse(System.Net.HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to read any rule types")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        public async Task<IActionResult> GetRulesFromDevices([FromBody] int[] deviceIds)
        {
            // Only deviceIds is set, so every other RuleQuery field keeps its default. The body
            // must be a non-null array, because ToList is called on it directly.
            RuleQuery ruleQuery = new RuleQuery
            {
                deviceIds = deviceIds.ToList()
            };

            // No filter and no rule types are passed, and the result is returned unsorted and
            // unpaged.
            var rules = await RulesService2.QueryRules(DatabaseContext, null, ruleQuery);

            return Ok(rules);
        }

        /// <summary>
        /// Get rules associated with a device.
        /// </summary>
        [ConnectAuthorize(new[] { PermissionTypes.DataCollectionRules, PermissionTypes.ActionRules, PermissionTypes.ComplianceRules, PermissionTypes.EnrollmentRules, PermissionTypes.AutomationRules }, FunctionPermissions.Read)]
        [Route("api/rules/device/{deviceId:int}")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(IEnumerable<RuleView>), Description = "On success, return list of rules")]
        [SwaggerResponse(System.Net.HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to read any rule types")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device id.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        public async Task<IActionResult> GetDeviceRules([FromRoute(Name = "deviceId")]int deviceId, [FromQuery]string sortProperty = null, [FromQuery]bool sortAsc = true, [FromBody] FilterExBoolBase query = null)
        {
            // A fresh RuleQuery scoped to the single route device; unlike GetRules, the hierarchy
            // flags are not set here.
            RuleQuery ruleQuery = new RuleQuery();
            ruleQuery.AddDeviceIds(deviceId);
            // The same expandDeviceTypeAndGroup flag is set in GetDeviceRulesByRuleType and
            // GetRulesWithIds, so these three device lookups query the same way.
            ruleQuery.expandDeviceTypeAndGroup = true;
            
            // The optional body filter narrows the rules; a null body passes a null filter.
            var rules = await RulesService2.QueryRules(DatabaseContext, query, ruleQuery);
            // Sorted with the same rules as GetRules, so a missing sortProperty gives id ascending
            // and an unknown one throws. Nothing is paged and no total-count header is sent.
            rules = SortRules(rules, sortProperty, sortAsc);

            return Ok(rules);
        }

        /// <summary>
        /// Get rules associated with a device group.
        /// </summary>
        [ConnectAuthorize(new[] { PermissionTypes.DataCollectionRules, PermissionTypes.ActionRules, PermissionTypes.ComplianceRules, PermissionTypes.EnrollmentRules, PermissionTypes.AutomationRules }, FunctionPermissions.Read)]
        [Route("api/rules/group/{groupId:int}")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(IEnumerable<RuleView>), Description = "On success, return list of rule view")]
        [SwaggerResponse(System.Net.HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to read any rule types")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device group id.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        public async Task<IActionResult> GetGroupRules([FromRoute(Name = "groupId")]int groupId, bool? searchUpGroupTree = null, [FromBody] FilterExBoolBase query = null)
        {
            RuleQuery ruleQuery = new RuleQuery();
            ruleQuery.AddGroupId(groupId);
            // The nullable flag is passed through unchanged, so leaving searchUpGroupTree out
            // hands null to the query instead of a fixed true or false.
            ruleQuery.searchUpGroupHierarchy = searchUpGroupTree;

            var rules = await RulesService2.QueryRules(DatabaseContext, query, ruleQuery);
            return Ok(rules);
        }

        /// <summary>
        /// Get rules associated with a device and rule type.
        /// </summary>
        [ConnectAuthorize(new[] { PermissionTypes.DataCollectionRules, PermissionTypes.ActionRules, PermissionTypes.ComplianceRules, PermissionTypes.EnrollmentRules, PermissionTypes.AutomationRules }, FunctionPermissions.Read)]
        [Route("api/rules/device/{deviceId:int}/type/{ruleType:int}")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(IEnumerable<RuleView>), Description = "On success, return OK")]
        [SwaggerResponse(System.Net.HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to read the given rule type")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device id.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpGet]
        public async Task<IActionResult> GetDeviceRulesByRuleType(
            [FromRoute(Name = "deviceId")]int deviceId,
            [FromRoute(Name = "ruleType")]RuleType ruleType)
        {
            RuleQuery ruleQuery = new RuleQuery();
            ruleQuery.AddDeviceIds(deviceId);
            ruleQuery.expandDeviceTypeAndGroup = true;

            // A one-element array limits the query to the rule type from the route; for example
            // ruleType 3 becomes new[] { (RuleType)3 }.
            var rules = await RulesService2.QueryRules(DatabaseContext, null, ruleQuery, new[] { ruleType });

            return Ok(rules);
        }

        /// <summary>
        /// Get device rules associated with a device group.
        /// </summary>
        [ConnectAuthorize(new[] { PermissionTypes.DataCollectionRules, PermissionTypes.ActionRules, PermissionTypes.ComplianceRules, PermissionTypes.EnrollmentRules, PermissionTypes.AutomationRules }, FunctionPermissions.Read)]
        [Route("api/rules/group/{groupId:int}/device-rules")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(IEnumerable<RuleView>), Description = "On success, return list of rules.")]
        [SwaggerResponse(System.Net.HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to read any rule types")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device group id.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpGet]
        public async Task<IActionResult> GetDeviceRulesByGroupId([FromRoute(Name = "groupId")]int groupId)
        {
            // Delegates entirely to RulesService2; the controller does no filtering, sorting or
            // paging of the result.
            var deviceRules = await RulesService2.GetDeviceRulesByGroupId(DatabaseContext, groupId);
            return Ok(deviceRules);
        }

        /// <summary>
        /// Queries rules for any mix of device, group and device type ids taken from the body,
        /// optionally restricted to one rule type.
        /// </summary>
        [ConnectAuthorize(new[] { PermissionTypes.DataCollectionRules, PermissionTypes.ActionRules, PermissionTypes.ComplianceRules, PermissionTypes.EnrollmentRules, PermissionTypes.AutomationRules }, FunctionPermissions.Read)]
        [Route("api/rules/query")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(IEnumerable<RuleView>), Description = "On success, return list of rules")]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null ids")]
        [SwaggerResponse(System.Net.HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to read any rule types")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid ids.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        public async Task<IActionResult> GetRulesWithIds([FromBody] RuleQueryView queryView)
        {
            // The id lists are assigned from the view as they are; a list left null in the body is
            // passed to the query as null.
            RuleQuery ruleQuery = new RuleQuery
            {
                deviceIds = queryView.DeviceIds,
                groupIds = queryView.GroupIds,
                typeIds = queryView.DeviceTypeIds,
                expandDeviceTypeAndGroup = true
            };

            // A missing RuleType becomes a null array rather than an empty one; a value such as 2
            // becomes new[] { 2 } as a RuleType.
            var ruleTypes = queryView.RuleType == null ? null : new[] { queryView.RuleType.Value };
            var rules = await RulesService2.QueryRules(DatabaseContext, null, ruleQuery, ruleTypes);

            return Ok(rules);
        }

        #region Creating A New Rule

        /// <summary>
        /// Creates an action rule, then mirrors it into RulesService2. Nothing is returned in the
        /// body.
        /// </summary>
        [ConnectAuthorize(new[] { PermissionTypes.DataCollectionRules, PermissionTypes.ActionRules }, FunctionPermissions.Create)]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.OK, null, Description = "Return OK on success")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to execute one of the rule's device actions, or the user does not have permission to update the rule type.")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid rule syntax.")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/rules/action")]
        [HttpPost]
        public async Task<IActionResult> CreateActionRule([FromBody] InputActionRuleCreationView inputActionRuleView)
        {
            {
                // The caller's id and permissions are handed to the service, which uses them when
                // it creates the rule.
                int userId = TokenUser.UserId;
                // IsActive defaults to true when the body leaves it out, so new rules start active
                // unless asked otherwise.
                var rule = await RulesService.CreateActionRule(
                    DatabaseContext,
                    inputActionRuleView.RuleView,
                    inputActionRuleView.IsActive ?? true,
                    userId,
                    TokenUser.Permissions);
                // Mirroring needs the rule object built by the previous call, so it cannot start
                // until creation has finished.
                await RulesService2.CreateFromLegacyRuleAsync(rule).ConfigureAwait(false);
                return Ok();
            }
        }

        /// <summary>
        /// Creates an individual automation rule and mirrors it, running under
        /// DbContextTransactionFilter.
        /// </summary>
        [ConnectAuthorize(PermissionTypes.AutomationRules, FunctionPermissions.Create)]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.OK, null, Description = "Return OK on success")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to execute one of the rule's device actions, or the user does not have permission to update the rule type.")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid rule syntax.")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/rules/indv-automation")]
        [HttpPost]
        [DbContextTransactionFilter]
        public async Task<IActionResult> CreateIndividualAutomationRule([FromBody] InputIndividualAutomationRuleCreationView inputIndividualAutomationRuleView)
        {
            {
                int userId = TokenUser.UserId;
                // This creation call is made without await, and its result is passed straight to
                // the mirroring step.
                var rule = RulesService.CreateIndividualAutomationRule(
                    DatabaseContext,
                    inputIndividualAutomationRuleView.RuleView,
                    inputIndividualAutomationRuleView.IsActive ?? true,
                    userId,
                    TokenUser.Permissions);
                await RulesService2.CreateFromLegacyRuleAsync(rule).ConfigureAwait(false);
                return Ok();
            }
        }

        /// <summary>
        /// Two ConnectAuthorize attributes are stacked here, one for enrollment rules and one for
        /// devices, both with the Create function permission.
        /// </summary>
        [ConnectAuthorize(PermissionTypes.EnrollmentRules, FunctionPermissions.Create)]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Create)]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.OK, null, Description = "Return OK on success")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to execute one of the rule's device actions, or the user does not have permission to update the rule type.")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid rule syntax.")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/rules/enrollment")]
        [HttpPost]
        [DbContextTransactionFilter]
        public async Task<IActionResult> CreateEnrollmentRule([FromBody] InputEnrollmentRuleCreationView inputEnrollmentRuleView)
        {
            // Unlike the other create calls, the whole TokenUser is passed instead of a separate
            // user id and permission set.
            var rule = await RulesService.CreateEnrollmentRule(
                  DatabaseContext,
                  inputEnrollmentRuleView.RuleView,
                  inputEnrollmentRuleView.IsActive ?? true,
                  TokenUser);
            // Mirrors the new enrollment rule before its schedule is started below.
            await RulesService2.CreateFromLegacyRuleAsync(rule).ConfigureAwait(false);
            // The schedule starts last because it needs rule.Id, which exists only after creation,
            // and it reads its settings from the same input view.
            await RulesService.StartAutoEnrollmentScheduleAsync(DatabaseContext, rule.Id, inputEnrollmentRuleView.RuleView).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Creates a compliance rule under the same Enrollment-style pair of permission checks,
        /// compliance rules and devices, and returns the new id.
        /// </summary>
        [ConnectAuthorize(PermissionTypes.ComplianceRules, FunctionPermissions.Create)]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Create)]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(int), Description = "Return OK on success")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to execute one of the rule's device actions, or the user does not have permission to update the rule type.")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid rule syntax.")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/rules/compliance")]
        [HttpPost]
        [DbContextTransactionFilter]
        public async Task<IActionResult> CreateComplianceRule([FromBody] InputComplianceRuleCreationView inputComplianceRuleView)
        {
            // The id and permissions of the current user are read from TokenUser for the creation
            // call.
            int userId = TokenUser.UserId;
            // Called without await like the automation variant; the returned rule feeds both the
            // mirroring step and the response.
            var rule = RulesService.CreateComplianceRule(
                DatabaseContext,
                inputComplianceRuleView.RuleView,
                inputComplianceRuleView.IsActive ?? true,
                userId,
                TokenUser.Permissions);
            // Mirroring must finish before the response, so the id is not returned to the caller
            // until both services know the rule.
            await RulesService2.CreateFromLegacyRuleAsync(rule).ConfigureAwait(false);
            // Only this create endpoint returns data, namely the new rule's id.
            return Ok(rule.Id);
        }

        #endregion

        #region Updating An Existing Rule

        /// <summary>
        /// This is the new API to update any type of rule.
        /// Updates an existing rule.
        /// The user must have permission to update the source rule type, the destination rule type, and permission to execute all device actions in the new rule.
        /// </summary>
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.OK, null, Description = "Return OK on success")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to execute one of the rule's device actions, or user does not have permissions to update either the source or destination rule type.")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid rule id.")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid rule syntax.")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/rules/{ruleId:int}")]
        [HttpPut]
        [DbContextTransactionFilter]
        [ConnectAuthorize(new[] { PermissionTypes.DataCollectionRules, PermissionTypes.ActionRules, PermissionTypes.ComplianceRules, PermissionTypes.EnrollmentRules, PermissionTypes.AutomationRules }, FunctionPermissions.Update)]
        public async Task<IActionResult> UpdateRule([FromRoute] int ruleId, [FromBody] InputRuleWrapperView inputRule)
        {
            // RulesService applies the update with the full TokenUser, and the rule it returns is
            // what gets mirrored below.
            var rule = await RulesService.UpdateRuleAsync(DatabaseContext, ruleId, inputRule, TokenUser).ConfigureAwait(false);
            // isUpdate is set to true so the mirrored rule is treated as an update of an
            // existing entry rather than a new one.
            await RulesService2.CreateFromLegacyRuleAsync(rule, isUpdate: true).ConfigureAwait(false);
            // Nothing is returned; clients that need the new state call GetRuleById.
            return Ok();
        }
        #endregion

        /// <summary>
        /// Renames an existing rule.
        /// </summary>
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.OK, null, Description = "Return OK on success")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to update the given rule type")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid rule id.")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/rules/rename/{ruleId:int}")]
        [HttpPut]
        [DbContextTransactionFilter]
        [ConnectAuthorize(new[] { PermissionTypes.DataCollectionRules, PermissionTypes.ActionRules, PermissionTypes.ComplianceRules, PermissionTypes.EnrollmentRules, PermissionTypes.AutomationRules }, FunctionPermissions.Update)]
        public async Task<IActionResult> RenameRule(
            [FromRoute(Name = "ruleId")]int ruleId,
            [FromQuery(Name = "ruleName")]string ruleName,
            [FromQuery(Name = "description")]string description = null)
        {
            // Only RulesService is called here; RulesService2 is not told about the new name or
            // description. A description left out of the query is passed as null.
            await RulesService.RenameRule(DatabaseContext, ruleId, ruleName, description);
            return Ok();
        }

        /// <summary>
        /// Deletes the specified rules. The user must have permission to administer the rule type for each of the rules in the collection.
        /// </summary>
        [ConnectAuthorize(new[] { PermissionTypes.DataCollectionRules, PermissionTypes.ActionRules, PermissionTypes.ComplianceRules, PermissionTypes.EnrollmentRules, PermissionTypes.AutomationRules }, FunctionPermissions.Delete)]
        [Route("api/rules")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.OK, null, Description = "Return OK on success")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to update the given rule type")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpDelete]
        [DbContextTransactionFilter]
        public async Task<IActionResult> DeleteRules([FromBody] IEnumerable<int> ruleIds)
        {
            // RuleDeletionService reports which of the requested ids it deleted, and that result
            // is kept for the next step.
            IEnumerable<int> rulesDeleted = await RuleDeletionService.DeleteRulesAsync(DatabaseContext, ruleIds).ConfigureAwait(false);

            // RulesService2 receives both the requested ids and the deleted ids, so it can tell
            // the two sets apart.
            await RulesService2.DeleteRulesAsync(ruleIds, rulesDeleted).ConfigureAwait(false);

            // The response does not report which ids were deleted.
            return Ok();
        }

        /// <summary>
        /// Suspends the given rule.
        /// </summary>
        [ConnectAuthorize(new[] { PermissionTypes.DataCollectionRules, PermissionTypes.ActionRules, PermissionTypes.ComplianceRules, PermissionTypes.EnrollmentRules, PermissionTypes.AutomationRules }, FunctionPermissions.Update)]
        [Route("api/rules/suspend/{ruleId:int}")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.OK, null, Description = "Return OK on success")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to update the given rule type")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ErrorView), Description = "Rule does not exist")]
        [HttpPut]
        [DbContextTransactionFilter]
        public async Task<IActionResult> SuspendRule([FromRoute(Name = "ruleId")]int ruleId)
        {
            // Suspension only sets the active flag to false through RulesService2; RulesService is
            // not called.
            await RulesService2.SetRuleActiveAsync(DatabaseContext, ruleId, isActive: false);
            return Ok();
        }

        /// <summary>
        /// Activates the given rule.
        /// </summary>
        [ConnectAuthorize(new[] { PermissionTypes.DataCollectionRules, PermissionTypes.ActionRules, PermissionTypes.ComplianceRules, PermissionTypes.EnrollmentRules, PermissionTypes.AutomationRules }, FunctionPermissions.Update)]
        [Route("api/rules/activate/{ruleId:int}")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.OK, null, Description = "Return OK on success")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to update the given rule type")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [NSwag.Annotations.SwaggerResponse(System.Net.HttpStatusCode.NotFound, typeof(ErrorView), Description = "Rule does not exist")]
        [HttpPut]
        [DbContextTransactionFilter]
        public async Task<IActionResult> ActivateSuspendedRule([FromRoute(Name = "ruleId")]int ruleId)
        {
            // Mirror of SuspendRule: the same service call with isActive set to true.
            await RulesService2.SetRuleActiveAsync(DatabaseContext, ruleId, isActive: true);
            return Ok();
        }

        /// <summary>
        /// Orders rule views by a property named at runtime. A blank name gives id ascending,
        /// "date" maps to CreationDate, RuleType uses its alphabetical ordinal, and any other name
        /// is looked up by reflection on RuleView.
        /// </summary>
        private static List<RuleView> SortRules(List<RuleView> ruleViews, string sortProperty, bool sortAsc)
        {
            // A null, empty or whitespace name forces ascending order on "id", ignoring the
            // sortAsc passed in; for example ("", false) still sorts ascending. "id" is then
            // resolved by the reflection lookup like any other name.
            if (string.IsNullOrWhiteSpace(sortProperty))
            {
                sortProperty = "id";
                sortAsc = true;
            }
            else if (sortProperty == "date")
            {
                sortProperty = nameof(RuleView.CreationDate);
            }
            else if (sortProperty.Equals(nameof(RuleView.RuleType), StringComparison.InvariantCultureIgnoreCase))
            {
                return !sortAsc
                    ? ruleViews.OrderByDescending(r => r.RuleType.GetAlphabeticalOrdinal()).ToList()
                    : ruleViews.OrderBy(r => r.RuleType.GetAlphabeticalOrdinal()).ToList();
            }

            // Searches the public instance properties of RuleView, ignoring case under the current
            // culture, and takes the first match, so "creationdate" resolves to CreationDate.
            var sortPropertyInfo = typeof(RuleView).GetProperties().FirstOrDefault(p => string.Equals(p.Name, sortProperty, StringComparison.CurrentCultureIgnoreCase));

            // An unmatched name is logged and then raised as InvalidArgumentException with
            // ErrorCode.InvalidSortProperty; nothing is returned for it.
            if (sortPropertyInfo == null)
            {
                Log.Error("Invalid property name: {SortProperty}", sortProperty);
                throw new InvalidArgumentException(ErrorCode.InvalidSortProperty, "Invalid property name: " + sortProperty);
            }

            // Keys are boxed objects compared with the default comparer, so the property's type
            // must implement IComparable or the sort throws when two values are compared. OrderBy
            // is stable, so ties keep the order the query returned.
            ruleViews = sortAsc
                ? ruleViews.OrderBy(r => sortPropertyInfo.GetValue(r)).ToList()
                : ruleViews.OrderByDescending(r => sortPropertyInfo.GetValue(r)).ToList();
            return ruleViews;
        }

        /// <summary>
        /// Static logger tagged with this controller's type. Because the field is named Log, the
        /// Serilog static class has to be named in full here.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
