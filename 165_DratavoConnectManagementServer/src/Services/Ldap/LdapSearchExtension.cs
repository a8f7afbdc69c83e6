using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common.Directories;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;

namespace Dratavo.Connect.ManagementServer.Services.Ldap
{
    /// <summary>
    /// Runs an ILdapSearch on one connection and, if that gives no valid result and the search
    /// chases referrals, repeats it on the referred hosts.
    /// </summary>
    public static class LdapSearchExtension
    {
        private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A true result from StartSearch ends the search; referrals are only followed after a
        /// miss.
        /// </summary>
        public static void DoSearch(this ILdapSearch search, LdapConnection currentConnection)
        {
            if (currentConnection is null)
            {
                throw new ArgumentNullException(nameof(currentConnection));
            }

            if (search is null)
            {
                throw new ArgumentNullException(nameof(search));
            }

            // note: reference might be defined as out parameter, but if the method could not receive search response it's impossible to initialize
            SearchResponse response;
            if (StartSearch(search, currentConnection, out response))
            {
                return;
            }

            // referral
            if (!search.ChaseReferrals)
            {
                return;
            }

            // Host names are stored upper-cased so each host is compared without regard to case;
            // the starting host is added first so a referral back to it is skipped.
            var visitedHosts = new ConcurrentBag<string> { currentConnection.SessionOptions.HostName.ToUpperInvariant() };
            BeginReferringSearch(search, response, visitedHosts);
        }

        /// <summary>
        /// Starts one task for each referred host not yet visited and blocks until all of them
        /// finish.
        /// </summary>
        private static void BeginReferringSearch(ILdapSearch search, SearchResponse response, ConcurrentBag<string> visitedHosts)
        {
            var referralHosts = search.LoadReferralHostsFromSearchResponse(response);
            if (!referralHosts.Any())
            {
                return;
            }

            var tasks = new ConcurrentBag<Task>();

            foreach (var host in referralHosts)
            {
                var upHost = host.ToUpperInvariant();
                if (visitedHosts.Contains(upHost))
                {
                    continue;
                }

                // The host is marked as visited before its task starts, so a later referral to the
                // same host in this loop is skipped.
                visitedHosts.Add(upHost);

                tasks.Add(Task.Factory.StartNew(() => ChildSearchTask(host, search, visitedHosts)));
            }

            try
            {
                // Failures inside tasks are gathered into one AggregateException, which is logged
                // and not rethrown, so one failing host does not stop the caller.
                Task.WaitAll(tasks.ToArray());
            }
            catch (AggregateException aex)
            {
                Log.Error(aex, "Failed to begin referring search");
            }
            finally
            {
                foreach (var task in tasks)
                {
                    task.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread, so visitedHosts must stay a concurrent collection. Only
        /// DirectoryServiceException is caught here; other exceptions reach Task.WaitAll.
        /// </summary>
        private static void ChildSearchTask(string host, ILdapSearch search, ConcurrentBag<string> visitedHosts)
        {
            try
            {
                var connectionInfo = (LdapConnectionConfiguration)search.Context.ConnectionInfo.Clone();
                connectionInfo.Server = host;
                using var connection = search.Context.CreateLdapConnection(connectionInfo);

                // The referred host itself was marked as visited by the caller; only a connection
                // that reached another, already visited host is skipped.
                var upHost = connection.SessionOptions.HostName.ToUpperInvariant();
                if (upHost != host.ToUpperInvariant() && visitedHosts.Contains(upHost))
                {
                    return;
                }

                visitedHosts.Add(upHost);

                // note: reference might be defined as out parameter, but if the method could not receive search response it's impossible to initialize
                SearchResponse response;
                if (StartSearch(search, connection, out response))
                {
                    return;
                }

                BeginReferringSearch(search, response, visitedHosts);
            }
            catch (DirectoryServiceException exception)
            {
                Log.Error(exception, "Failed to finish a child search");
            }
        }

        /// <summary>
        /// Sends the request and returns the result of CheckSearchResponseWithValidResult. When the
        /// paged path is not taken, response can be null.
        /// </summary>
        private static bool StartSearch(ILdapSearch search, LdapConnection currentConnection, out SearchResponse response)
        {
            var distinguishedName = search.GetDefaultDistinguishedName(currentConnection);
            var ldapFilter = search.LdapFilter;
            var searchScope = search.SearchScope;
            var attributeList = search.SearchAttributeList;
            var request = new SearchRequest(distinguishedName, ldapFilter, searchScope, attributeList);

            // The connection's own referral chasing is set to match the search on every call,
            // because the same connection is reused by other searches.
            currentConnection.SessionOptions.ReferralChasing = search.ChaseReferrals ? ReferralChasingOptions.All : ReferralChasingOptions.None;

            // An anonymous connection is bound first with the thread's security context. If that
            // is refused, the connection switches to Basic for this search and for every later
            // one.
            if (currentConnection.AuthType is AuthType.Anonymous)
            {
                try
                {
                    // set credentials to NULL means the security context associated with the current thread is sent to the server
                    currentConnection.Credential = null;

                    // this function will throw if anonymous auth is not sufficient to do the bind
                    LdapConnectionUtilities.BindSetProtocolVersion(currentConnection);
                }
                catch (InvalidOperationException)
                {
                    // anonymous bind is not sufficient, so fall back to basic authentication
                    currentConnection.AuthType = AuthType.Basic;
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to start search");
                    // Errors other than a refused anonymous bind are logged and rethrown to the
                    // caller.
                    throw;
                }
            }

            var start = DateTime.Now;

            // Some LDAP implementations restrict the number of objects that can be retrieved at one time
            // therefore we need to do paged searches for LDAP only
            // in case of referral chasing from AD to AD Global Catalog, it fails because of AD internals

            // ReSharper disable once RedundantAssignment
            ICollection<SearchResultEntry>? resultEntries = null;

            // Paging is used only for LDAP providers and only when referrals are not chased.
            if (search.Context.ConnectionInfo.ProviderType.IsOfTypeOrTest(Common.Directories.DirectoriesProviderType.Ldap) && !search.ChaseReferrals)
            {
                resultEntries = PerformPagedSearch(request, currentConnection, out response);
            }
            else
            {
                response = (SearchResponse?)currentConnection.SendRequest(request);

                // Entries are copied into a list so the result count and validation work on a
                // plain collection.
                if (response is { Entries: not null })
                {
                    resultEntries = response.Entries.Cast<SearchResultEntry>().ToList();
                }
            }

            // The elapsed time comes from DateTime.Now, so it is affected by changes to the system
            // clock.
            var end = DateTime.Now;
            var ts = end - start;
            var message = string.Format(
                CultureInfo.InvariantCulture,
                "LDAP: {0} host({1}); request([{2}],[{3}],[{4}],[{5}]); response({6} ms): got({7})",
                search.GetType().Name,
                currentConnection.SessionOptions.HostName,
                distinguishedName ?? string.Empty,
                ldapFilter,
                searchScope,
                attributeList == null ? string.Empty : string.Join(";", attributeList),
                ts.TotalMilliseconds,
                resultEntries == null ? 0 : resultEntries.Count);
            Log.Debug(message);

            return search.CheckSearchResponseWithValidResult(resultEntries, currentConnection);
        }

        /// <summary>
        /// Fetches every page of the result and returns all entries as one list. The response
        /// output holds the last page.
        /// </summary>
        private static ICollection<SearchResultEntry> PerformPagedSearch(SearchRequest request, LdapConnection currentConnection, out SearchResponse response)
        {
            var list = new List<SearchResultEntry>();

            // Establish and intialize the page control
            var pageControl = new PageResultRequestControl(500);
            request.Controls.Add(pageControl);

            do
            {
                response = currentConnection.SendRequest(request) as SearchResponse;

                // Cookies(paging) seems to work through to V3 Server, but not V2 Server - Suspect issue is in server to server referral chasing environment.
                // So I have to continue to manully retrieve then pass in a Collection object to the caller to resolve.
                foreach (var control in response.Controls)
                {
                    if (control is PageResultResponseControl resultControl)
                    {
                        // The cookie from the server is passed back with the next request to
                        // continue from where the last page ended. An empty cookie ends the loop.
                        pageControl.Cookie = resultControl.Cookie;
                        break;
                    }
                }

                foreach (SearchResultEntry entry in response.Entries)
                {
                    list.Add(entry);
                }
            }
            while (pageControl.Cookie.Length != 0); // Loop until the last page of results are returned.

            return list;
        }
    }
}
