using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Globalization;
using System.Security.Principal;
using Dratavo.HelpDesk.Framework.Client.MobiControl;
using Dratavo.HelpDesk.Framework.Client.MobiControl.Models;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.HelpDesk.Service.Contracts.Reporter;
using Dratavo.HelpDesk.Service.Reporter.Database.Interface;
using Dratavo.HelpDesk.Service.Reporter.RestApi.Models;
using IFilterCollection = Dratavo.HelpDesk.Framework.Client.Models.FilterCollection<Dratavo.HelpDesk.Service.Contracts.Reporter.ReporterModel>;
using Resources = Dratavo.HelpDesk.Service.Reporter.RestApi.Properties.Resources;
using System.Data.Common;

namespace Dratavo.HelpDesk.Service.Reporter.RestApi.Providers
{
    /// <summary>
    /// Default implementation for Dratavo.HelpDesk user
    /// </summary>
    public class DefaultReporterProvider : IReporterProvider
    {
        #region Copy-Pasta

        private static readonly log4net.ILog Log =
          log4net.LogManager.GetLogger(typeof(DefaultReporterProvider));

        #endregion

        #region Fields

        private readonly System.Security.Principal.IPrincipal _principal;

        private IMcPublicService _mcPublicService;
        private IMcPrivateService _mcPrivateService;

        private bool? _supportsHelpDeskSecurity;

        private static readonly object DefaultInstanceLock = new object();

        #endregion

        #region Ctors

        /// <summary>
        /// Initializes a new instance of the DefaultReporterProvider class.
        /// </summary>
        public DefaultReporterProvider(IReporterDataProvider dataProvider, IMcPublicService mcPublicService, IMcPrivateService mcPrivateService, IPrincipal principal)
        {
            this.DataProvider = dataProvider;
            this.McPublicService = mcPublicService;
            this.McPrivateService = mcPrivateService;
            this._principal = principal;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the current identity support HelpDesk security.
        /// </summary>
        public bool SupportsHelpDeskSecurity
        {
            // Defaults to true until it is set explicitly.
            get { return this._supportsHelpDeskSecurity ?? true; }

            set { this._supportsHelpDeskSecurity = value; }
        }

        /// <summary>
        /// Gets or sets the reporter data.
        /// </summary>
        private IReporterDataProvider DataProvider { get; set; }

        /// <summary>
        /// Gets or sets the MC public service.
        /// </summary>
        /// <value>
        /// The MC public service.
        /// </value>
        private IMcPublicService McPublicService
        {
            get
            {
                // The token is attached lazily on first use, and only if none is set and the
                // caller is authenticated. An anonymous principal gets the service unchanged.
                if (this._mcPublicService != null &&
                    !this._mcPublicService.Connection.HasToken &&
                    this._principal.Identity.IsAuthenticated)
                {
                    this._mcPublicService.Connection.ApplyToken(
                        this._principal.Identity.GetMobiControlAuthToken());
                }

                return this._mcPublicService;
            }

            set { this._mcPublicService = value; }
        }

        /// <summary>
        /// Gets or sets the MC private service.
        /// </summary>
        /// <value>
        /// The MC private service.
        /// </value>
        private IMcPrivateService McPrivateService
        {
            get
            {
                //add seesion id to the private service if not logged in
                if (this._mcPrivateService != null && !this._mcPrivateService.Connection.HasToken && this._principal.Identity.IsAuthenticated)
                {
                    this._mcPrivateService.ApplySessionId(this._principal.Identity.GetMobiControlSessionId());
                }

                return this._mcPrivateService;
            }
            set
            {
                this._mcPrivateService = value;
            }
        }

        #endregion


        #region Public Methods - IReporterProvider

        /// <summary>
        /// Creates the reporter.
        /// </summary>
        /// <param name="newReporter">The data.</param>
        /// <returns>Dratavo.HelpDesk user</returns>
        public ReporterModel CreateReporter(NewReporterModel newReporter)
        {
            Log.TraceBegin();

            if (newReporter == null)
            {
                throw new ArgumentNullException("newReporter");
            }

            ReporterModel result;
            var toInsert = newReporter.ToData();
            try
            {
                DataProvider.Insert(toInsert);
                // The row is read back by the id that Insert is expected to set on toInsert.
                result = DataProvider.Get(toInsert.ReporterId).ToModel();
            }
            catch (SqlException ex)
            {
                // HandleSqlException throws InvalidInputException for a duplicate key. For any
                // other error it only logs, and the rethrow passes the original SqlException on.
                HandleSqlException(toInsert, ex);
                throw;
            }

            Log.DebugFormat("Created reporter, id={0} email={1}", result.ReporterId, result.Email);

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Updates the reporter.
        /// </summary>
        /// <remarks>
        /// This is a full update on the reporter model.
        /// </remarks>
        /// <param name="updatedReporter">The updated reporter.</param>
        /// <returns>Dratavo.HelpDesk user</returns>
        public ReporterModel UpdateReporter(ReporterModel updatedReporter)
        {
            Log.TraceBegin();

            if (updatedReporter == null)
            {
                throw new ArgumentNullException("updatedReporter");
            }

            var current = DataProvider.Get(updatedReporter.ReporterId);
            if (current == null)
            {
                throw new ArgumentOutOfRangeException("updatedReporter", Resources.DefaultReporterProvider_UpdateReporter_Invalid_reporter_id);
            }

            // Rows that are not editable are rejected before any write happens.
            if (!(current.IsEditable()))
            {
                throw new InvalidInputException(Resources.Error_ReporterNotEditable);
            }

            var toUpdate = updatedReporter.ToData(true);
            try
            {
                // Only these columns are written. Columns not listed keep their stored values,
                // whatever the model holds.
                const ReporterDataColumns columns =
                    ReporterDataColumns.FirstName |
                    ReporterDataColumns.LastName |
                    ReporterDataColumns.UILanguage |
                    ReporterDataColumns.Email |
                    ReporterDataColumns.PhoneNumber |
                    ReporterDataColumns.MCSid |
                    ReporterDataColumns.MCUserName |
                    ReporterDataColumns.MCLdapConnectionName |
                    ReporterDataColumns.MCKind |
                    ReporterDataColumns.MCDomain;

                DataProvider.Update(toUpdate, columns);
                // The row is read back after the write so the returned model reflects what the
                // database stored.
                updatedReporter = DataProvider.Get(toUpdate.ReporterId).ToModel();
            }
            catch (SqlException ex)
            {
                HandleSqlException(toUpdate, ex);
                throw;
            }

            Log.DebugFormat("Updated reporter, id={0} email={1}", updatedReporter.ReporterId, updatedReporter.Email);

            Log.TraceEnd();
            return updatedReporter;
        }

        /// <summary>
        /// Returns the collection of matching reporter based on the search parameters.
        /// </summary>
        /// <param name="reporterIds">The id of the reporter to match, null is all.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="searchText">The reporter name search text.</param>
        /// <param name="excludeIds">The IDs to exclude from the results, null will return all IDs.</param>
        /// <param name="max">The maximum number of results to return.</param>
        /// <param name="reporterGroupConfig"> The group config containing group name and bool to indicate if its an Ldap group.</param>
        /// <param name="searchExternal">if set to <c>true</c> [search external].</param>
        /// <returns></returns>
        public IEnumerable<ReporterModel> GetReporters(IEnumerable<int> reporterIds, IFilterCollection filter, string searchText, IEnumerable<int> excludeIds, int max, ReporterGroupConfig reporterGroupConfig, bool searchExternal, bool includeSavedReporters)
        {
            Log.TraceBegin();

            var reporterGroupValue = string.Empty;
            var isLdap = false;

            if (reporterGroupConfig != null)
            {
                reporterGroupValue = reporterGroupConfig.ReporterGroup;
                isLdap = reporterGroupConfig.IsLdap;
            }

            var reporterIdArray = reporterIds != null ? reporterIds.ToArray() : null;

            IEnumerable<ReporterModel> retVal;

            // A null or empty id list means the call searches all reporters; otherwise only the
            // given ids are fetched, and searchExternal is ignored.
            if (reporterIdArray == null || !reporterIdArray.Any())
            {
                retVal = this.GetMatchingReporters(searchText, searchExternal, reporterGroupValue, isLdap, includeSavedReporters);
            }
            else
            {
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Getting reporters: {0}", string.Join(", ", reporterIdArray));
                }

                retVal = this.DataProvider.GetSpecific(reporterIdArray).Select(reporter => reporter.ToModel());
            }

            if (filter != null && filter.Count > 0)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Filtering Tickets By: {0}", filter);
                }

                retVal = retVal.Where(filter.GetLambdaFunction());
            }

            var excludeIdArray = excludeIds != null ? excludeIds.ToArray() : null;

            if (excludeIdArray != null && excludeIdArray.Any())
            {
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Excluding Reporters: {0}", string.Join(", ", excludeIdArray));
                }

                // Exclusion runs after the optional filter, and both are deferred until ToArray
                // below.
                retVal = retVal.Where(reporter => !excludeIdArray.Any(id => reporter.ReporterId == id));
            }

            // Text search and ranking run on the filtered set. The Take below then caps the result
            // again; a max of 0 or below takes everything.
            retVal = SearchAndFilterList(retVal.ToArray(), searchText, max);

            if (max > 0)
            {
                Log.DebugFormat("Taking up to {0} results", max);
                retVal = retVal.Take(max);
            }
            else
            {
                Log.Debug("Taking all results");
            }

            Log.TraceEnd();
            return retVal;
        }

        /// <summary>
        /// Gets reporter information
        /// </summary>
        /// <param name="id">The id of the reporter</param>
        /// <returns>Information about the reporter</returns>
        public ReporterModel GetReporter(int id)
        {
            Log.TraceBegin();
            ReporterModel result = null;

            try
            {
                var data = DataProvider.Get(id);

                if (data != null)
                {
                    result = data.ToModel();
                    Log.DebugFormat("Got reporter {0}: {1} {2}", id, data.FirstName, data.LastName);
                }
            }
            catch (DbException ex)
            {
                // A database failure is logged and treated as not found, so the caller receives
                // null either way.
                Log.DebugFormat("DbException while getting reporter {0}, message: {1}", id, ex.Message);
            }

            Log.TraceEnd();

            return result;
        }

        #endregion

        /// <summary>
        /// Gets all users that are found in LDAP.
        /// </summary>
        /// <param name="searchText">The Text to search for in users.</param>
        /// <returns>The users that match the search text.</returns>
        public IEnumerable<McApplicationUserModel> GetUserByLdap(string searchText)
        {
            // Without a session id, LDAP connections cannot be listed, so an empty list is
            // returned instead of calling the server.
            if (string.IsNullOrWhiteSpace(this.McPrivateService.GetSessionId()))
            {
                Log.Warn("A Valid Session ID is required to search from Ldap.");
                return new List<McApplicationUserModel>();
            }

            var root = McPrivateService.GetLdapConnections().Result;
            var retVal = new List<McApplicationUserModel>();

            if (root != null && root.LdapConnections != null)
            {
                foreach (var ldapConnection in root.LdapConnections)
                {
                    var ldapSearchResult = new List<McLdapUserModel>();

                    // A failure on one connection is logged and skipped, so users from the other
                    // connections are still returned.
                    try
                    {
                        // The user type passed is LdapSearchType.Users. Each result is tagged with
                        // the connection it came from, so the same name seen on two connections
                        // yields two entries.
                        ldapSearchResult.AddRange(McPublicService.SearchLdap(ldapConnection.Name, searchText, LdapSearchType.Users).Result);

                        retVal.AddRange(ldapSearchResult.Select(t => new McApplicationUserModel
                        {
                            Name = t.Name,
                            Sid = t.Sid,
                            DisplayName = t.DisplayName,
                            Domain = t.DomainName,
                            EmailAddress = t.EmailAddress,
                            FirstName = t.FirstName,
                            LastName = t.LastName,
                            MiddleName = t.MiddleName,
                            PhoneNumber = t.PhoneNumber,
                            Kind = McUserKind.LdapUser.ToString(),
                            LdapConnectionName = ldapConnection.Name,
                        }));
                    }
                    catch (AggregateException ex)
                    {
                        Log.Error("LDAP Unexpected or Unsupported content returned by MobiControl", ex);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Filters the specified list on if it contains search text.
        /// </summary>
        /// <param name="reporterCollection">The reporter collection.</param>
        /// <param name="searchText">The search text.</param>
        /// <param name="max">The maximum number of matches is being returned</param>
        /// <returns>Filtered reporter List</returns>
        private static IEnumerable<ReporterModel> SearchAndFilterList(ReporterModel[] reporterCollection, string searchText, int max)
        {
            if (!string.IsNullOrEmpty(searchText))
            {
                Log.DebugFormat(
                    "Filtering Reporters by search text: {0}",
                    searchText);

                var reporterList = new List<ReporterModel>();

                GetReportersByName(reporterList, reporterCollection, SearchType.StartsWith, searchText, max);

                // Passes run in order of priority: names that start with the text, then names that
                // contain it, then email when the text has '@'. Each pass only tops up the list up
                // to max, and duplicates are skipped.
                if (MoreResultsNeeded(max, reporterList))
                {
                    GetReportersByName(reporterList, reporterCollection, SearchType.Contains, searchText, max);
                }

                if (MoreResultsNeeded(max, reporterList) && searchText.Contains('@'))
                {
                    GetReportersByEmail(reporterList, reporterCollection, searchText, max);
                }

                return reporterList;
            }

            // With no search text, the collection is returned unranked and in database order.
            return reporterCollection;
        }

        private static void HandleSqlException(ReporterData reporter, SqlException ex)
        {
            // 2601 is SQL Server's duplicate key error for a unique index. It is reported to the
            // caller as an Email constraint violation.
            if (ex.Number == 2601)
            {
                Log.DebugFormat("Violation of UNIQUE DB field for a reporter, id={0} email={1}", reporter.ReporterId, reporter.Email);

                // The trace is closed here because the throw skips the TraceEnd in the calling
                // method.
                Log.TraceEnd();
                throw new InvalidInputException(string.Format(CultureInfo.CurrentUICulture, Resources.Error_ConstraintsViolation, "Email"));
            }

            Log.ErrorFormat("SqlException while processing reporter id={0}: {1}", reporter.ReporterId, ex.Message);
            Log.Error(ex);
        }

        /// <summary>
        /// Uses the max parameter value to determine if more results on the current search are required to reach 
        /// the desired number of results. A maxResult value of zero indicates all results should be returned.
        /// </summary>
        /// <param name="maxResults">The maximum result count desired.</param>
        /// <param name="reporters">The current reporters in the results list.</param>
        /// <returns>
        /// True if more results are required to satisfy the requested result count; False otherwise.
        /// </returns>
        private static bool MoreResultsNeeded(int maxResults, List<ReporterModel> reporters)
        {
            // A max of 0 means no limit. A negative max compares as already satisfied, so no
            // further pass runs.
            return maxResults == 0 || reporters.Count() < maxResults;
        }

        /// <summary>
        /// Appends results from a current list of reporters with a list of new reporters.
        /// </summary>
        /// <param name="reporters">The reporters.</param>
        /// <param name="toAdd">To add.</param>
        /// <param name="maxResults">The maximum results.</param>
        /// <returns></returns>
        private static List<ReporterModel> AppendResults(List<ReporterModel> reporters, ICollection<ReporterModel> toAdd, int maxResults)
        {
            Log.TraceBegin();
            // Skips reporters already in the list, matched by ReporterId, so earlier passes keep
            // their higher rank.
            var newReporters =
                    from reporter in toAdd
                    where !reporters.Any(r => r.ReporterId == reporter.ReporterId)
                    select reporter;

            if (maxResults > 0)
            {
                // Append up to the max results
                newReporters = newReporters.Take(maxResults - reporters.Count());
            }

            // Append the filtered data
            reporters.AddRange(newReporters);
            Log.DebugFormat("Reporters Total: {0}", reporters.Count());

            Log.TraceEnd();
            return reporters;
        }

        /// <summary>
        /// Gets the Users or Reporters whose FirstName and/or LastName start with or contains the search text.
        /// Reporters da will be ordered alphabetically by firstname and then lastname, and concatenated to 
        /// the end of the results in the order they appear in.
        /// </summary>
        /// <param name="reporters">The list to apend to.</param>
        /// <param name="allReporterData">The reporter da.</param>
        /// <param name="searchType">Whether to search for 'begins with' or 'contains' in the name</param>
        /// <param name="reporterName">The reporter name values.</param>
        /// <param name="maxResults">The maximum query results that should be returned. Use 0 to return all results.</param>
        /// <returns>
        /// The enumerated list of results.
        /// </returns>
        private static IEnumerable<ReporterModel> GetReportersByName(List<ReporterModel> reporters, ICollection<ReporterModel> allReporterData, SearchType searchType, string reporterName, int maxResults)
        {
            Log.TraceBegin();
            ICollection<ReporterModel> data;
            // Every split between words is tried as first name / last name. "Mary Ann Lee" gives
            // first "Mary Ann", last "Lee", then first "Mary", last "Ann Lee". A single word skips
            // the loop.
            var values = reporterName.Split(' ');

            if (!string.IsNullOrEmpty(reporterName))
            {
                for (var i = 1; (i < values.Length) && MoreResultsNeeded(maxResults, reporters); i++)
                {
                    var lastName = string.Join(" ", values, values.Length - i, i);
                    var firstName = string.Join(" ", values, 0, values.Length - i);

                    Log.DebugFormat("Searching on FirstName: '{0}', LastName: {2} '{1}'",
                        firstName, lastName, searchType);

                    data = GetByFirstNameLastName(allReporterData, searchType, firstName, lastName, maxResults);
                    AppendResults(reporters, data, maxResults);
                }

                if (MoreResultsNeeded(maxResults, reporters))
                {
                    Log.DebugFormat("Searching on LastName: {1} '{0}'",
                        reporterName, searchType);

                    // The whole text is tried as a last name, then as a first name, then as a user
                    // name.
                    data = GetByLastName(allReporterData, searchType, reporterName, maxResults);
                    AppendResults(reporters, data, maxResults);
                }
            }

            if (MoreResultsNeeded(maxResults, reporters))
            {
                Log.DebugFormat("Searching on FirstName: {1} '{0}'",
                    reporterName, searchType);

                data = GetByFirstName(allReporterData, searchType, reporterName, maxResults);
                AppendResults(reporters, data, maxResults);
            }

            if (MoreResultsNeeded(maxResults, reporters))
            {
                Log.DebugFormat("Searching on User Name: {1} '{0}'",
                    reporterName, searchType);

                data = GetByUserName(allReporterData, searchType, reporterName, maxResults);
                AppendResults(reporters, data, maxResults);
            }

            Log.TraceEnd();
            return reporters;
        }

        private static IEnumerable<ReporterModel> GetReportersByEmail(List<ReporterModel> reporters, ICollection<ReporterModel> allReporterData, string emailAddress, int maxResults)
        {
            Log.TraceBegin();

            ICollection<ReporterModel> data = null;

            if (!string.IsNullOrEmpty(emailAddress))
            {
                Log.DebugFormat("Searching on EMail: {0}",
                    emailAddress);

                data = GetByEmail(allReporterData, emailAddress, maxResults);
                AppendResults(reporters, data, maxResults);

                if (MoreResultsNeeded(maxResults, reporters) && !emailAddress.StartsWith("@", StringComparison.Ordinal))
                {
                    // Check the start of the email address (the part before the '@')
                    var userName = emailAddress.Split('@')[0];

                    Log.DebugFormat("Searching on EMail first part of address: {0}", userName);

                    data = GetByEmail(allReporterData, userName, maxResults);
                    AppendResults(reporters, data, maxResults);
                }
            }

            Log.TraceEnd();
            return reporters;
        }

        /// <summary>
        /// Gets the Users or Reporters by first and last name.
        /// Reporters will be ordered alphabetically by firstname and then lastname, and filtered based on
        /// search terms.
        /// </summary>
        /// <param name="allReporterData">The Reporters.</param>
        /// <param name="lastNameSearchType">Type of the last name search.</param>
        /// <param name="firstName">First Name.</param>
        /// <param name="lastName">The Last Name.</param>
        /// <param name="maxResults">The maximum query results that should be returned. Use 0 to return all results.</param>
        /// <returns>
        /// The enumerated list of results.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">lastNameSearchType</exception>
        private static List<ReporterModel> GetByFirstNameLastName(
            ICollection<ReporterModel> allReporterData,
            SearchType lastNameSearchType,
            string firstName,
            string lastName,
            int maxResults)
        {
            // First name must match exactly, ignoring case. Rows with a null last name are dropped
            // so the last-name test cannot fail on null.
            var matchQuery = allReporterData.Where(
              data => string.Equals(firstName, data.FirstName, StringComparison.OrdinalIgnoreCase) && data.LastName != null);

            switch (lastNameSearchType)
            {
                case SearchType.Contains:
                    matchQuery = matchQuery.Where(data => data.LastName.IndexOf(lastName, StringComparison.OrdinalIgnoreCase) > -1);
                    break;
                case SearchType.StartsWith:
                    matchQuery = matchQuery.Where(data => data.LastName.StartsWith(lastName, StringComparison.OrdinalIgnoreCase));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("lastNameSearchType");
            }

            // Each pass is sorted by first name and then last name before the cut to max, so a
            // pass keeps the alphabetically first matches.
            matchQuery =
              matchQuery.OrderBy(data => data.FirstName).ThenBy(data => data.LastName);

            if (maxResults > 0)
            {
                matchQuery = matchQuery.Take(maxResults);
            }

            return matchQuery.ToList();
        }

        /// <summary>
        /// Gets the Users or Reporters by last name.
        /// Reporters will be ordered alphabetically by firstname and then lastname, and filtered based on
        /// search terms.
        /// </summary>
        /// <param name="allReporterData">The Reporters.</param>
        /// <param name="lastNameSearchType">Type of the last name search.</param>
        /// <param name="lastName">The Last Name.</param>
        /// <param name="maxResults">The maximum query results that should be returned. Use 0 to return all results.</param>
        /// <returns>
        /// The enumerated list of results.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">lastNameSearchType</exception>
        private static List<ReporterModel> GetByLastName(
            ICollection<ReporterModel> allReporterData,
            SearchType lastNameSearchType,
            string lastName,
            int maxResults)
        {
            IEnumerable<ReporterModel> matchQuery;

            switch (lastNameSearchType)
            {
                case SearchType.Contains:
                    // Unlike the combined search, a null LastName here throws.
                    matchQuery = allReporterData.Where(data => data.LastName.IndexOf(lastName, StringComparison.OrdinalIgnoreCase) > -1);
                    break;
                case SearchType.StartsWith:
                    matchQuery = allReporterData.Where(data => data.LastName.StartsWith(lastName, StringComparison.OrdinalIgnoreCase));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("lastNameSearchType");
            }

            matchQuery =
              matchQuery.OrderBy(data => data.FirstName).ThenBy(data => data.LastName);

            if (maxResults > 0)
            {
                matchQuery = matchQuery.Take(maxResults);
            }

            return matchQuery.ToList();
        }

        /// <summary>
        /// Gets the Users or Reporters by first  name.
        /// Reporters will be ordered alphabetically by firstname and then lastname, and filtered based on
        /// search terms.
        /// </summary>
        /// <param name="allReporterData">The Reporters.</param>
        /// <param name="firstNameSearchType">Type of the last name search.</param>
        /// <param name="firstName">First Name.</param>
        /// <param name="maxResults">The maximum query results that should be returned. Use 0 to return all results.</param>
        /// <returns>
        /// The enumerated list of results.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">firstNameSearchType</exception>
        private static List<ReporterModel> GetByFirstName(
            ICollection<ReporterModel> allReporterData,
            SearchType firstNameSearchType,
            string firstName,
            int maxResults)
        {
            IEnumerable<ReporterModel> matchQuery;

            switch (firstNameSearchType)
            {
                case SearchType.Contains:
                    // A null FirstName throws here.
                    matchQuery = allReporterData.Where(data => data.FirstName.IndexOf(firstName, StringComparison.OrdinalIgnoreCase) > -1);
                    break;
                case SearchType.StartsWith:
                    matchQuery = allReporterData.Where(data => data.FirstName.StartsWith(firstName, StringComparison.OrdinalIgnoreCase));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("firstNameSearchType");
            }

            matchQuery =
              matchQuery.OrderBy(data => data.FirstName).ThenBy(data => data.LastName);

            if (maxResults > 0)
            {
                matchQuery = matchQuery.Take(maxResults);
            }

            return matchQuery.ToList();
        }

        /// <summary>
        /// Gets the Users or Reporters by user name.
        /// Reporters will be ordered alphabetically by firstname and then lastname, and filtered based on
        /// search terms.
        /// </summary>
        /// <param name="allReporterData">The Reporters.</param>
        /// <param name="userNameSearchType">Type of the last name search.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="maxResults">The maximum query results that should be returned. Use 0 to return all results.</param>
        /// <returns>
        /// The enumerated list of results.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">userNameSearchType</exception>
        private static List<ReporterModel> GetByUserName(
            ICollection<ReporterModel> allReporterData,
            SearchType userNameSearchType,
            string userName,
            int maxResults)
        {
            IEnumerable<ReporterModel> matchQuery;

            switch (userNameSearchType)
            {
                case SearchType.Contains:
                    matchQuery = allReporterData.Where(data => !string.IsNullOrEmpty(data.Name) && data.Name.IndexOf(userName, StringComparison.OrdinalIgnoreCase) > -1);
                    break;
                case SearchType.StartsWith:
                    matchQuery = allReporterData.Where(data => !string.IsNullOrEmpty(data.Name) && data.Name.StartsWith(userName, StringComparison.OrdinalIgnoreCase));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("userNameSearchType");
            }

            matchQuery = matchQuery.OrderBy(data => data.FirstName).ThenBy(data => data.LastName);

            if (maxResults > 0)
            {
                matchQuery = matchQuery.Take(maxResults);
            }

            return matchQuery.ToList();
        }

        private static List<ReporterModel> GetByEmail(
          ICollection<ReporterModel> allReporterData, string emailAddress, int maxResults)
        {
            // An empty text would match every email, so it is rejected.
            if (emailAddress.IsNullOrEmpty())
            {
                throw new ArgumentOutOfRangeException("emailAddress");
            }

            var matchQuery =
              allReporterData.Where(data => !string.IsNullOrEmpty(data.Email) && data.Email.IndexOf(emailAddress, StringComparison.OrdinalIgnoreCase) > -1);

            matchQuery =
              matchQuery.OrderBy(data => data.FirstName).ThenBy(data => data.LastName);

            if (maxResults > 0)
            {
                matchQuery = matchQuery.Take(maxResults);
            }

            return matchQuery.ToList();
        }

        //It the User has a last name use it otherwise use a user name.
        //The front end clients do not honor the optional last name therefore the only recourse is to
        //format the data so it will appear correctly in the clients.
        private static IEnumerable<McApplicationUserModel> FormatUserName(IEnumerable<McApplicationUserModel> mcUsers)
        {
            foreach (var user in mcUsers)
            {
                if (string.IsNullOrEmpty(user.LastName))
                {
                    // The user name is copied into LastName because clients need a last name to
                    // show the entry.
                    user.LastName = user.Name;
                }
            }

            return mcUsers;
        }

        /// <summary>
        /// Gets a set of reporter domain models that match the input search criteria.
        /// </summary>
        /// <param name="searchText">The search text.</param>
        /// <param name="searchExternal">if set to <c>true</c> [search external].</param>
        /// <param name="groupName">The group name.</param>
        /// <param name="isLdap">if set to <c>true</c> [is ldap].</param>
        /// <param name="includeSavedReporters">Use to indicate that "saved" Reporters (whose Id isn't -1 will be included in the results.</param>
        /// <returns>A set of reporter models that match the input search criteria.</returns>
        private IEnumerable<ReporterModel> GetMatchingReporters(string searchText, bool searchExternal, string groupName, bool isLdap, bool includeSavedReporters)
        {
            Log.Debug("Getting all reporters to return");
            // Loads every stored reporter; all later search, filter and exclude steps run in
            // memory over this set.
            IEnumerable<ReporterModel> retVal = this.DataProvider.GetAll().Select(reporter => reporter.ToModel());

            //If filtering for an LDAP search than filter by Null Kind as it will be at the Reporter Level.
            if (searchExternal)
            {
                // When searching externally, only local reporters with no Kind are kept here.
                // Stored external users come back through UpdateMobiControlReporters or
                // IncludeLocalReporterModels, so the union below does not list them twice.
                retVal = retVal.Where(user => string.IsNullOrEmpty(user.Kind)).ToList();
            }

            // Text containing '@' switches the external lookup to exact email matching; any other
            // text matches by name.
            var searchBy = !string.IsNullOrEmpty(searchText) && searchText.Contains('@') ? MCSearchBy.EMail : MCSearchBy.Name;

            if (!string.IsNullOrEmpty(searchText))
            {
                Log.DebugFormat(
                    "Filtering Reporters by search text: {0}",
                    searchText);

                var reporterList = new List<ReporterModel>();
                IEnumerable<McApplicationUserModel> externalUsers = null;

                if (searchExternal)
                {
                    // External lookup is skipped unless the identity carries MobiControl claims
                    // and HelpDesk security is on. In that case reporterList stays empty, apart
                    // from saved reporters.
                    if (this.SupportsHelpDeskSecurity && this._principal.Identity.HasMobiControlClaims())
                    {
                        // The LDAP path searches every LDAP connection and ignores groupName; the
                        // group path ignores LDAP.
                        externalUsers = isLdap ? this.GetUserByLdap(searchText) : GetMobiControlUsers(searchText, groupName, searchBy);
                        // FormatUserName sets LastName in place on each user, so the result must
                        // be a sequence whose elements stay the same objects when it is enumerated
                        // again.
                        externalUsers = FormatUserName(externalUsers);

                        reporterList = UpdateMobiControlReporters(externalUsers);
                    }

                    if (includeSavedReporters)
                    {
                        // Adds every stored reporter of the searched kind, whether it matches the
                        // text or not.
                        reporterList = IncludeLocalReporterModels(reporterList, isLdap);   
                    }
                    
                    // The union removes duplicates using ReporterModelCompare. Local rows come
                    // first, then external ones, in the order they were found.
                    retVal = retVal.Union(reporterList, new ReporterModelCompare()).ToArray();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Gets all MobiControl Users that match the specified name.
        /// </summary>
        /// <param name="searchText">The Text to search by.</param>
        /// <param name="searchBy">How to search by, name or email address.</param>
        /// <param name="reporterGroup">reporter group name</param>
        /// <returns>A set of MobiControl Users that match the specified name.</returns>
        private IEnumerable<McApplicationUserModel> GetMobiControlUsers(string searchText, string reporterGroup, MCSearchBy searchBy = MCSearchBy.Name)
        {
            Log.TraceBegin();
            IEnumerable<McApplicationUserModel> retVal = new McApplicationUserModel[0];
            var groupName = reporterGroup;

            IEnumerable<McApplicationUserModel> mcUsers = new McApplicationUserModel[0];
            try
            {
                // The union with an empty array plus McApplicationUserNameComparer removes users
                // that the comparer treats as the same. Distinct alone uses the model's own
                // equality. GetResult blocks until the call completes, and a failure surfaces as
                // the original exception.
                mcUsers = mcUsers.Union(this.McPublicService.GetUsersByGroupName(groupName).GetAwaiter().GetResult().Distinct(), new McApplicationUserNameComparer());
                switch (searchBy)
                {
                    case MCSearchBy.Name:
                        retVal =
                          mcUsers
                            .Where(user =>
                              (user.Name != null && user.Name.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) != -1)
                              || (user.DisplayName != null && user.DisplayName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) != -1));
                        break;
                    case MCSearchBy.EMail:
                        retVal =
                          mcUsers
                            .Where(user => user.EmailAddress != null && searchText.Equals(user.EmailAddress, StringComparison.OrdinalIgnoreCase));
                        break;
                }
            }
            catch (RestRequestException ex)
            {
                Log.Error("The get users by MC group name failed.", ex);
            }

            Log.TraceEnd();
            // Returns an empty set when the request fails with RestRequestException or when searchBy
            // matches neither case.
            return retVal;
        }

        private List<ReporterModel> UpdateMobiControlReporters(IEnumerable<McApplicationUserModel> externalUsers)
        {
            Dictionary<bool, List<UserReporterPair>> users;

            // The lock is static, so all instances share it. The read of current reporters, the
            // insert of missing ones and the bulk update run as one step per process. Without it,
            // two concurrent searches could both see a user as missing and insert it twice.
            lock (DefaultInstanceLock)
            {
                //Matches between the Lists of Users and Reporters
                var currentReporters = this.DataProvider.GetAll().Where(reporter => reporter.MCUserName != null);
                // Builds one pair per external user, keyed on user name + domain + kind, e.g.
                // "jsmith" + "CORP" + "LdapUser" gives "jsmithCORPLdapUser". SingleOrDefault
                // throws if two stored reporters share the same key. The pairs are split into a
                // dictionary keyed true (already stored) or false (not stored), and either key may
                // be missing.
                users =
                    externalUsers.GroupJoin(currentReporters,
                        externalUser => externalUser.Name + externalUser.Domain + externalUser.Kind, //Include Kind in this match as we may have multiple users with the same name.
                        reporter => reporter.MCUserName + reporter.MCDomain + reporter.MCKind,
                        (externalUser, reporters) => new UserReporterPair
                        {
                            MCUser = externalUser,
                            Reporter = reporters.SingleOrDefault()
                        }).GroupBy(item => item.Reporter != null).ToDictionary(x => x.Key, x => x.ToList());

                //1. Insert Reporter Where there is none.
                if (users.ContainsKey(false))
                {
                    var toInsert = users[false].Select(pair => pair.MCUser.ToReporterData()).ToArray();
                    this.DataProvider.Insert(toInsert);
                    // Zip relies on toInsert being in the same order as users[false], which holds
                    // because toInsert was projected from it one-to-one. The pairs then point at
                    // the inserted ReporterData objects rather than at null.
                    users[false] = users[false].Zip(toInsert, (pair, data) =>
                    {
                        pair.Reporter = data;
                        return pair;
                    }).ToList();
                }

                //2. Update each match
                BulkUpdate(currentReporters, externalUsers);
            }

            // Flattens both the stored and the newly inserted groups into one list of models. If
            // there are no external users, the dictionary is empty and the list is empty.
            var retVal = users.Aggregate(new List<ReporterModel>(), (list, pairs) =>
            {
                list.AddRange(pairs.Value.Select(v => v.Reporter.ToModel()));
                return list;
            });

            return retVal;
        }

        private List<ReporterModel> IncludeLocalReporterModels(List<ReporterModel> reporters, bool isLdapSearch)
        {
            var savedReporters = this.DataProvider.GetAll()
                .Where(reporter => string.Equals(reporter.MCKind, (isLdapSearch ? McUserKind.LdapUser : McUserKind.MobiControlUser).ToString(), StringComparison.OrdinalIgnoreCase))
                .Select(reporter => reporter.ToModel())
                .ToArray();

            reporters.AddRange(savedReporters);

            return reporters;
        }

        private void BulkUpdate(IEnumerable<ReporterData> currentReporters, IEnumerable<McApplicationUserModel> externalUsers)
        {
            // Only users whose stored row shares domain, user name and kind, and differs in a
            // name, email, phone or Sid field, are rewritten. Unchanged users cause no write.
            var toUpdate = externalUsers
              .Where(u => currentReporters.Any(c =>
                //Include Kind in this match as we may have multiple users with the same name.
                c.MCDomain == u.Domain &&
                c.MCUserName == u.Name &&
                c.MCKind == u.Kind &&
                (c.FirstName != u.FirstName ||
                c.LastName != u.LastName ||
                c.Email != u.EmailAddress ||
                c.PhoneNumber != u.PhoneNumber ||
                c.MCSid != u.Sid)
                ))
              .Select(u => new ReporterData
              {
                  FirstName = u.FirstName,
                  LastName = u.LastName,
                  Email = u.EmailAddress,
                  MCSid = u.Sid,
                  MCUserName = u.Name,
                  PhoneNumber = u.PhoneNumber,
                  MCLdapConnectionName = u.LdapConnectionName,
                  MCDomain = u.Domain,
                  MCKind = u.Kind
              }).ToArray();

            // Runs even when toUpdate is empty.
            this.DataProvider.Update(toUpdate);
        }

        #region Nested types

        // ReSharper disable InconsistentNaming

        private enum SearchType
        {
            StartsWith,
            Contains
        }

        private class UserReporterPair
        {
            public McApplicationUserModel MCUser { get; set; }

            public ReporterData Reporter { get; set; }
        }

        private enum MCSearchBy
        {
            Name,
            EMail
        }

        private enum McUserKind
        {
            LdapUser,
            MobiControlUser
        }

        // ReSharper restore InconsistentNaming

        #endregion
    }
}
