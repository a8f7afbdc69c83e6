/*
 * Exposes REST endpoints that search, read, create and update reporters, and read or change the
 * reporter group configuration, by turning each request into calls on a user info service and
 * mapping the returned users to reporter models. The constructor reads the search limit once from
 * configuration. Searches combine that limit with the stored reporter group config and a filter
 * rewritten from reporter property names to user property names. Before each service call, a token
 * is applied to the user info service connection: reads pass on the incoming request's token,
 * while writes generate a new one. Service errors are logged and mostly returned as HTTP responses
 * that carry the service's status code.
 */
#region Imports

using Dratavo.HelpDesk.Framework.AccessControl;
using Dratavo.HelpDesk.Framework.AccessControl.Providers;

using Dratavo.HelpDesk.Framework.Client;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Configuration.Providers;
using Dratavo.HelpDesk.Framework.Core;

using Dratavo.HelpDesk.Framework.RestApi;
using Dratavo.HelpDesk.Framework.RestApi.Controllers;
using Dratavo.HelpDesk.Framework.RestApi.ModelBinders;
using Dratavo.HelpDesk.Framework.RestApi.Security;

using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.SelfHost.Filters;

using Dratavo.HelpDesk.Service.Contracts.Reporter;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;

using Dratavo.HelpDesk.Service.Reporter.RestApi.Models;
using Dratavo.HelpDesk.Service.Reporter.RestApi.Properties;

using log4net;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.ModelBinding;

#endregion Imports

namespace Dratavo.HelpDesk.Service.Reporter.RestApi.Controllers
{
    /// <summary>
    /// Every action requires an authenticated caller and a valid license. Actions marked again with
    /// LicenseAuthorize repeat that check at the action level. The empty route prefix means the
    /// routes below are relative to the service root.
    /// </summary>
    [Authorize]
    [LicenseAuthorize(LicenseStatus.Valid)]
    [RoutePrefix("")]
    public class ReporterController : BasicController, IReporterService
    {
        #region Constructors and Destructors

        /// <summary>
        /// Stores the injected services and fixes ReporterSearchLimit for this instance. The
        /// configured value is a string, so it is parsed here. For example, "25" gives 25, while a
        /// missing config, a null value or "abc" falls back to DefaultSearchResultLimit (10) and
        /// logs an error.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Coupling is allowed.")]
        [ExcludeFromCodeCoverage]
        public ReporterController(IConfigurationProvider configurationProvider, IUserInfoService userInfoService, ITokenGenerator tokenGenerator, ISecurityProvider<ReporterGroupConfig> securityProvider)
        {
            Log.TraceBegin();

            ConfigurationProvider = configurationProvider;
            UserInfoService = userInfoService;
            TokenGenerator = tokenGenerator;
            SecurityProvider = securityProvider;

            // Get configured Reporter search limit
            var globalLimit = ConfigurationProvider.ReadConfiguration<ReporterSearchConfig>();
            int reporterSearchLimitGlobal;
            // The null-conditional means a missing ReporterSearchConfig reaches TryParse as null,
            // which fails, so the default branch covers it as well.
            if (!Int32.TryParse(globalLimit?.ReporterSearchResultsMax, out reporterSearchLimitGlobal))
            {
                reporterSearchLimitGlobal = DefaultSearchResultLimit;
                Log.ErrorFormat("ReporterController search limit not found or invalid, using default of: {0}", reporterSearchLimitGlobal);
            }
            ReporterSearchLimit = reporterSearchLimitGlobal;
            Log.TraceEnd();
        }
        #endregion Constructors and Destructors

        #region Public Properties
        /// <summary>
        /// Reporter Search limit as configured by the system administrator.
        /// </summary>
        public int ReporterSearchLimit { get; set; }

        /// <summary>
        /// Fallback limit used only when the configured search limit cannot be parsed.
        /// </summary>
        public const int DefaultSearchResultLimit = 10;

        #endregion Public Properties

        #region Private and Protected Properties
        /// <summary>
        /// The four service properties below are assigned only in the constructor and are read by
        /// the actions.
        /// </summary>
        private IConfigurationProvider ConfigurationProvider { get; set; }

        private ISecurityProvider<ReporterGroupConfig> SecurityProvider { get; set; }

        private IUserInfoService UserInfoService { get; set; }

        private ITokenGenerator TokenGenerator { get; set; }
        #endregion Private and Protected Properties

        #region IReporterService Implementation

        /// <summary>
        /// Search for Reporters. Unless take is given, a maximum of ReporterSearchLimit will be returned.
        /// </summary>        
        /// <param name="filter">Optional.</param>
        /// <param name="searchText">Optional. Partial search criteria.</param>
        /// <param name="excludeIds">Optional. Ids of Reporters that must be excluded from the results.</param>
        /// <param name="take">Optional. Set whether results are limited.</param>
        /// <param name="reporterIds">Optional. Ids of Reporters that must be included from the results.</param>
        /// <param name="searchExternal">Optional. Whether to include external LDAP results in the search</param>
        /// <param name="includeSavedReporters">Optional. Whether to include already saved reporters in the search.</param>
        /// <returns>A collection of Reporters.</returns>
        [HttpGet]
        [WarningMessageHeaderFilter]
        [Route("")]
        public async Task<IEnumerable<ReporterModel>> GetReporters([ModelBinder(typeof(CsvModelBinder))]IEnumerable<int> reporterIds = null, [ModelBinder(typeof(FilterModelBinder<ReporterModel>))] FilterCollection<ReporterModel> filter = null,
                                                                   [ModelBinder(typeof(WhitespaceStringModelBinder))] string searchText = null, [ModelBinder(typeof(CsvModelBinder))] IEnumerable<int> excludeIds = null,
                                                                   int? take = null, bool? searchExternal = null, bool? includeSavedReporters = null)
        {
            // Works out the result cap, loads the reporter group config, runs a user search
            // limited to the configured reporter group, and maps the users to reporters. If the
            // search throws a RestRequestException and the caller did not set
            // includeSavedReporters, the search is run once more with external search off. A
            // warning header is then added instead of failing the request.
            Log.TraceBegin();

            // Check if Search Limit was supplied
            var max = 0;
            // Example: take null uses ReporterSearchLimit, take 5 gives max 5, and take 0 or -3
            // leaves max at 0. That 0 is passed on as the limit, and the log treats it as "all
            // results".
            if (!take.HasValue)
            {
                Log.DebugFormat("take parameter not provided, taking configured limit of {0} results", ReporterSearchLimit);
                max = ReporterSearchLimit;
            }
            else if (take > 0)
            {
                Log.DebugFormat("take parameter is greater than zero, taking {0} results", take.Value);
                max = take.Value;
            }
            else
            {
                Log.Debug("take parameter less than or equal to zero, taking all results");
            }

            // Get the Reporter Group Config
            var config = GetReporterGroupConfig().Result;

            // Get external results?
            var external = false;
            // Both optional flags default to false when not supplied.
            if (searchExternal != null)
            {
                external = searchExternal.Value;
            }

            var savedReporters = false;
            if (includeSavedReporters != null)
            {
                savedReporters = includeSavedReporters.Value;
            }
            

            // Apply Token
            UserInfoService.Connection.ApplyToken(Request);

            // Convert incoming Filter Collection
            var newFilter = ConvertToUserInfoModelFilterCollection(filter);
            Log.Debug(newFilter);

            // Get the Users
            IEnumerable<UserInfoModel> users = null;
            try
            {

                // The group array always holds the single configured ReporterGroup, so results are
                // restricted to members of that group.
                users = await UserInfoService.SearchUserInfo(
                    searchText, reporterIds, excludeIds, newFilter,
                    config.IsLdap, null, !config.IsLdap, //isLdap and isNotLdap must be opposites
                    new[] { config.ReporterGroup }, external, savedReporters, max);
            }
            catch (RestRequestException ex)
            {
                // The retry happens only when includeSavedReporters was omitted. It then runs with
                // external false and savedReporters true, whatever searchExternal was. When the
                // caller set the flag explicitly, the original exception propagates.
                if (includeSavedReporters == null)
                {
                    // WarningMessageHeaderFilter on this action reads this request property, so
                    // the caller still gets a result plus a warning about the failed external
                    // search.
                    Request.Properties["WarningMessageHeaderFilter.Message"] = String.Format(Resources.Warning_ExternalSearch, ex.Message);
                    Log.Warn("Request to get users failed. Retrying without external search.", ex);
                    users = await UserInfoService.SearchUserInfo(
                        searchText, reporterIds, excludeIds, newFilter,
                        config.IsLdap, null, !config.IsLdap, //isLdap and isNotLdap must be opposites
                        new[] { config.ReporterGroup }, false, true, max);
                }
                else
                {
                    throw;
                }
            }

            // Convert Users to Reporters
            var reporters = users.Select(u => u.ToReporterModel()).ToList();
            // The guard avoids building the joined id list when debug logging is off.
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Found Reporters: {0}", string.Join(", ", reporters.Select(reporter => reporter.ReporterId)));
            }

            Log.TraceEnd();

            return reporters;
        }

        /// <summary>
        /// Get the details for a Reporter.
        /// </summary>
        /// <param name="id">Reporter Id of the Reporter to retrieve.</param>
        /// <returns>The details of the Reporter. If the Reporter cannot be retrieved
        /// a HTTPResponse Exception is thrown. If the Reporter does not
        /// exist then null is returned.</returns>        
        [HttpGet]
        [Route("{id}")]
        public async Task<ReporterModel> GetReporter(int id)
        {
            // Reads one user by id and maps it to a reporter. A NotFound from the user info
            // service is logged and turned into a null result rather than an error.
            Log.TraceBegin();
            Log.DebugFormat("Getting details of reporter {0} to return", id);

            // Apply Token
            UserInfoService.Connection.ApplyToken(Request);

            // Get the user
            UserInfoModel user = null;
            try
            {
                user = await UserInfoService.GetUserInfo(id);
            }
            catch (RestRequestException requestException)
            {
                // Any other status is returned to the client as an HTTP response with the same
                // status code and the exception message as its body.
                if (requestException.StatusCode == HttpStatusCode.NotFound)
                {
                    Log.Error("Reporter could not be found, returning empty result", requestException);
                }
                else
                {
                    Log.Error("Failed to get Reporter from User Info Service", requestException);
                    throw new HttpResponseException(new HttpResponseMessage(requestException.StatusCode) { Content = new StringContent(requestException.Message) });
                }
            }

            // Convert user to Reporter
            ReporterModel reporter = null;
            // user is null only when the NotFound branch above was taken.
            if (user != null)
            {
                reporter = user.ToReporterModel();
            }

            Log.TraceEnd();

            return reporter;
        }

        /// <summary>
        /// CreateEditableUser
        /// </summary>
        [Route("")]
        [HttpPost]
        [LicenseAuthorize]
        public async Task<ReporterModel> CreateReporter(NewReporterModel requestParameters)
        {
            // Checks the EditReporter permission, converts the new reporter to a user model, and
            // creates it in the user info service under a freshly generated token. It returns the
            // created user as a reporter.
            Log.TraceBegin();

            Log.Debug("Creating reporter");

            // The null check comes before the permission check, so a missing body fails with
            // ArgumentNullException even for callers without the permission.
            if (requestParameters == null)
            {
                throw new ArgumentNullException("requestParameters");
            }

            //check EditReporter permsission
            SecurityProvider.EnsureCan("EditReporter", User.Identity as ClaimsIdentity, "Reporter", new ReporterGroupConfig());


            // Create User
            UserInfoModel createdUser;
            try
            {
                // Convert Reporter to User
                var user = requestParameters.ToUserInfoModel();

                // Generate the token
                var token = TokenGenerator.GenerateHelpDeskToken(User.Identity as ClaimsIdentity,
                    new Claim("Service", "UserInfo"));

                // Unlike the read actions, the connection gets a token generated from the caller's
                // identity plus a Service=UserInfo claim, rather than the incoming request's
                // token.
                UserInfoService.Connection.ApplyToken(token);

                createdUser = await UserInfoService.CreateUserInfo(user);
            }
            catch (RestRequestException requestException)
            {
                // Check for constraints validation error
                if (requestException.StatusCode == (HttpStatusCode)422)
                {
                    Log.Error("Unprocessible Entity from User Info Service", requestException);
                    throw new HttpResponseException(
                        new HttpResponseMessage(requestException.StatusCode)
                        {
                            Content = new StringContent(string.Format(Resources.Error_ConstraintsViolation, requestParameters.Email))
                        });
                }
                
                // Pass up rest request exceptions
                Log.Error(requestException);
                // Every other RestRequestException keeps its status code and message when passed
                // to the client.
                throw new HttpResponseException(new HttpResponseMessage(requestException.StatusCode) { Content = new StringContent(requestException.Message) });
            }

            // Convert to Reporter
            var createdReporter = createdUser.ToReporterModel();

            Log.DebugFormat("Reporter created with Id={0}", createdReporter.ReporterId);

            Log.TraceEnd();

            return createdReporter;
        }

        [LicenseAuthorize]
        [HttpPut]
        [Route("{id}")]
        public async Task<ReporterModel> UpdateReporter(int id, ReporterModel requestParameters)
        {
            // Validates the body, checks the EditReporter permission and checks that the route id
            // matches the body id. It then loads the current user to confirm it is editable before
            // sending the update, with the same error mapping as CreateReporter.
            Log.TraceBegin();

            Log.Debug("Updating reporter");

            // Order matters: null body, then permission, then id mismatch (400). Each later check
            // relies on the earlier ones having passed.
            if (requestParameters == null)
            {
                throw new ArgumentNullException("requestParameters");
            }

            //check EditReporter permsission
            SecurityProvider.EnsureCan("EditReporter", User.Identity as ClaimsIdentity, "Reporter", new ReporterGroupConfig());

            // Check if Reporter Ids are the same
            if (id != requestParameters.ReporterId)
            {
                // Example: PUT /7 with ReporterId 8 in the body is rejected here before any call
                // to the user info service.
                throw new HttpResponseException(new HttpResponseMessage { StatusCode = HttpStatusCode.BadRequest, Content = new StringContent(Resources.Error_MismatchedReporterId) });
            }

            // Update User
            UserInfoModel updatedUser;
            try
            {
                // Generate a token for the User Info Service
                var token = TokenGenerator.GenerateHelpDeskToken(User.Identity as ClaimsIdentity,
                    new Claim("Service", "UserInfo"));

                // The token must be applied before the editability lookup, because that
                // GetUserInfo call uses the same connection.
                UserInfoService.Connection.ApplyToken(token);

                // Convert Reporter To User
                var userToUpdate = requestParameters.ToUserInfoModel();

                // Check if User is editable
                if (!(await UserInfoService.GetUserInfo(id)).IsEditable())
                {
                    // InvalidInputException is not a RestRequestException, so the catch below does
                    // not handle it and it leaves the action unchanged. A failed lookup, such as a
                    // NotFound, is a RestRequestException and is mapped by the catch.
                    throw new InvalidInputException(Resources.Error_ReporterNotEditable);
                }

                updatedUser = await UserInfoService.UpdateUserInfo(id, userToUpdate);
            }
            catch (RestRequestException requestException)
            {
                // Check for constraints validation error
                if (requestException.StatusCode == (HttpStatusCode)422)
                {
                    Log.Error("Unprocessible Entity from User Info Service", requestException);
                    throw new HttpResponseException(
                        new HttpResponseMessage(requestException.StatusCode)
                        {
                            Content = new StringContent(string.Format(Resources.Error_ConstraintsViolation, requestParameters.Email))
                        });
                }

                // Pass up rest request exceptions
                Log.Error(requestException);
                throw new HttpResponseException(new HttpResponseMessage(requestException.StatusCode) { Content = new StringContent(requestException.Message) });
            }

            // Convert to Reporter
            var updatedReporter = updatedUser.ToReporterModel();

            Log.DebugFormat("Reporter updated with Id={0}", updatedReporter.ReporterId);

            Log.TraceEnd();

            return updatedReporter;
        }
        #endregion IReporterService Implementation

        #region Reporter Group Methods

        /// <summary>
        /// Returns the stored reporter group config. It runs synchronously and is wrapped in a
        /// completed task. GetReporters also calls it directly and reads .Result.
        /// </summary>
        [LicenseAuthorize]
        [Route("config/reportergroup")]
        [HttpGet]
        public Task<ReporterGroupConfig> GetReporterGroupConfig()
        {
            Log.TraceBegin();

            var reporterConfig = ConfigurationProvider.ReadConfiguration<ReporterGroupConfig>();

            Log.TraceEnd();

            return Task.FromResult(reporterConfig);
        }

        /// <summary>
        /// Saves a new reporter group config after the UpdateReporterGroupConfiguration permission
        /// check. It rejects an empty group name with 400 and returns whatever the configuration
        /// provider hands back after the update.
        /// </summary>
        [HttpPut]
        [Route("config/reportergroup")]
        [LicenseAuthorize]
        public Task<ReporterGroupConfig> UpdateReporterGroupConfig(ReporterGroupConfig reporterGroupConfig) 
        {
            //check UpdateReporterGroupConfiguration permsission
            SecurityProvider.EnsureCan("UpdateReporterGroupConfiguration", User.Identity as ClaimsIdentity, 
                "ReporterGroupConfiguration", reporterGroupConfig);

            Log.TraceBegin();

            if (reporterGroupConfig == null)
            {
                throw new ArgumentNullException("reporterGroupConfig");
            }

            // The group name is required because GetReporters searches within exactly this group.
            if (string.IsNullOrEmpty(reporterGroupConfig.ReporterGroup))
            {
                throw new HttpResponseException(new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.BadRequest,
                    Content = new StringContent(Resources.Configuration_groupNameCanNotBeEmpty)
                });
            }

            var updatedConfig = ConfigurationProvider.UpdateConfiguration(reporterGroupConfig);

            Log.TraceEnd();

            return Task.FromResult(updatedConfig);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds a reporter filter as an equivalent user filter by converting each top-level
        /// expression. A null or empty filter yields null, which SearchUserInfo receives as its
        /// filter argument.
        /// </summary>
        private static FilterCollection<UserInfoModel> ConvertToUserInfoModelFilterCollection(FilterCollection<ReporterModel> filter)
        {
            Log.TraceBegin();
            FilterCollection<UserInfoModel> newFilter = null;
            if (!filter.IsNullOrEmpty())
            {
                newFilter = new FilterCollection<UserInfoModel>();
                foreach (var filterExpression in filter.Expressions)
                {
                    var converted = ConvertExpression(filterExpression);
                    newFilter.Add(converted);
                }
            }

            Log.DebugFormat("Converted {0} Filter Collection to {1}", filter, newFilter);
            Log.TraceEnd();

            return newFilter;
        }

        /// <summary>
        /// Dispatches on the expression's runtime type. Operator nodes recurse into both sides, so
        /// a whole expression tree is converted. Any node type other than OperatorExpression or
        /// PropertyExpression throws NotSupportedException and fails the search.
        /// </summary>
        private static IFilterExpression ConvertExpression(IFilterExpression expression)
        {
            IFilterExpression convertedExpression;
            var operatorExpression = expression as OperatorExpression;
            var propertyExpression = expression as PropertyExpression;
            if (operatorExpression != null)
            {
                convertedExpression = ConvertOperatorExpression(operatorExpression);
            }
            else if (propertyExpression != null)
            {
                convertedExpression = ConvertPropertyExpression(propertyExpression);
            }
            else
            {
                throw new NotSupportedException("Unsupported Filter Expression Type: " + expression.GetType());
            }

            return convertedExpression;
        }

        /// <summary>
        /// Copies the operator and converts the left and right subtrees independently. For example,
        /// (FullName eq x) and (Kind eq y) becomes (DisplayName eq x) and (UserType eq y).
        /// </summary>
        private static OperatorExpression ConvertOperatorExpression(OperatorExpression operatorExpression)
        {
            var converted = new OperatorExpression
            {
                FilterOperator = operatorExpression.FilterOperator,
            };
            converted.LeftExpression = ConvertExpression(operatorExpression.LeftExpression);
            converted.RightExpression = ConvertExpression(operatorExpression.RightExpression);

            Log.DebugFormat("Converted {0} Operator Expression to {1}", operatorExpression.ToFilterString(), converted.ToFilterString());

            return converted;
        }

        /// <summary>
        /// Maps reporter property names to user property names. Matching ignores case through
        /// ToUpperInvariant, so "reporterId" and "REPORTERID" both become "UserInfoId". The value
        /// list and the operation are copied unchanged.
        /// </summary>
        private static PropertyExpression ConvertPropertyExpression(PropertyExpression propertyExpression)
        {
            string propertyName;
            switch (propertyExpression.PropertyName.ToUpperInvariant())
            {
                case "REPORTERID":
                    propertyName = "UserInfoId";
                    break;

                case "FULLNAME":
                    propertyName = "DisplayName";
                    break;

                case "ISEDITABLE":
                    propertyName = "IsEditable";
                    break;

                case "KIND":
                    propertyName = "UserType";
                    break;

                case "NAME":
                    propertyName = "UserName";
                    break;

                // These names are the same on both models, so they pass through with the caller's
                // original casing, not the upper-cased form.
                case "FIRSTNAME":
                case "LASTNAME":
                case "EMAIL":
                case "PHONENUMBER":
                case "DOMAIN":
                    propertyName = propertyExpression.PropertyName;
                    break;

                // An unknown property fails the whole filter conversion, and with it the
                // GetReporters call.
                default:
                    throw new NotSupportedException("Unsupported Property: " + propertyExpression.PropertyName);
            }

            var converted = new PropertyExpression(propertyName, propertyExpression.Values, propertyExpression.Operation);

            Log.DebugFormat("Converted {0} expression to {1}", propertyExpression.ToFilterString(), converted.ToFilterString());

            return converted;
        }
        #endregion Private Methods

        #region Private Fields

        /// <summary>
        /// Static because the static filter conversion helpers log through it as well as the
        /// instance actions.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ReporterController));

        #endregion Private Fields
    }
}
