/*
 * Runs an ILdapSearch over an LDAP connection and, when the search's own result check fails and
 * the search allows referral chasing, follows referral hosts in parallel. DoSearch and
 * DoDNBasedSearch check their arguments, log, and call StartSearch. On failure they seed a bag of
 * upper-cased visited host names with the current host and call BeginReferringSearch. That method
 * starts one task per unvisited referral host. Each task opens its own connection, searches again,
 * and recurses on failure, with every task sharing the same visited bag. StartSearch builds the
 * request, sets referral chasing and anonymous binding, and pages results for Active Directory
 * when referrals are not chased.
 */
using System.Collections.Concurrent;
using System.DirectoryServices.Protocols;
using System.Globalization;
using Microsoft.Extensions.Logging;
using Dratavo.DirectoryServices.Model;

namespace Dratavo.DirectoryServices.LdapSearches;

public static class LdapSearchExtension
{
    /// <summary>
    /// Calls StartSearch without a DN, so the search runs from the search's default DN with the
    /// search's own scope.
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

        search.Context.Trace.LogInformation(string.Format(CultureInfo.InvariantCulture, "Do Search: {0}",
            search.GetType().Name));

        var searchSucceeded = StartSearch(search, currentConnection, out var response);

        if (!searchSucceeded && search.ChaseReferrals)
        {
            // Hosts are compared upper-cased, so "dc1" and "DC1" count as one host. Seeding the
            // current host means a referral pointing back to it is not searched again.
            var visitedHosts = new ConcurrentBag<string> { currentConnection.SessionOptions.HostName.ToUpperInvariant() };

            BeginReferringSearch(search, response, visitedHosts);
        }
    }

    /// <summary>
    /// Do a DN based Search with the specified LDAP connection
    /// </summary>
    /// <param name="currentConnection">LDAP connection instance</param>
    /// <param name="distinguishedName">Distinguished name to search against. This search is DN driven</param>
    public static void DoDNBasedSearch(this ILdapSearch search, LdapConnection currentConnection,
        string distinguishedName)
    {
        if (currentConnection is null)
        {
            throw new ArgumentNullException(nameof(currentConnection));
        }

        if (search is null)
        {
            throw new ArgumentNullException(nameof(search));
        }

        search.Context.Trace.LogInformation(string.Format(CultureInfo.InvariantCulture, "Do DN Search: {0}",
            search.GetType().Name));

        // Base scope limits the search to the entry named by distinguishedName itself. StartSearch
        // keeps Base rather than replacing it with search.SearchScope.
        var searchSucceeded = StartSearch(search, currentConnection, out var response, distinguishedName, SearchScope.Base);

        if (!searchSucceeded && search.ChaseReferrals)
        {
            var visitedHosts = new ConcurrentBag<string> { currentConnection.SessionOptions.HostName.ToUpperInvariant() };

            BeginReferringSearch(search, response, visitedHosts);
        }
    }

    private static void BeginReferringSearch(ILdapSearch search, SearchResponse response, ConcurrentBag<string> visitedHosts)
    {
        // See if we have any Referrals.
        var referralHosts = search.LoadReferralHostsFromSearchResponse(response);

        // Returning here ends the recursion when the failed response names no referral hosts.
        if (!referralHosts.Any())
        {
            return;
        }

        var childSearchTasks = new ConcurrentBag<Task>();

        foreach (var referralHost in referralHosts)
        {
            var host = referralHost.ToUpperInvariant();

            // Hosts already in the shared bag are skipped. This bag is what keeps two hosts that
            // refer to each other from looping forever.
            if (visitedHosts.Contains(host))
            {
                continue;
            }

            visitedHosts.Add(host);

            // Each host gets its own task, and the lambda captures that iteration's upper-cased
            // host name.
            var task = Task.Factory.StartNew(() =>
            {
                ChildSearchTask(host, search, visitedHosts);
            });

            childSearchTasks.Add(task);
        }

        try
        {
            // Blocks until every child task, and therefore every nested referral level below it,
            // has finished. Task failures arrive as an AggregateException, which is only logged as
            // warnings, so the public methods still return normally.
            Task.WaitAll(childSearchTasks.ToArray());
        }
        catch (AggregateException aggregateException)
        {
            search.Context.Trace.LogWarning("Aggregate Exception thrown with the following inner exceptions:");
            foreach (var exc in aggregateException.InnerExceptions)
            {
                search.Context.Trace.LogWarning(string.Format(CultureInfo.InvariantCulture, "Exception: {0}, Message: {1}:",
                    exc.GetType().Name, exc.Message));
            }
        }
        finally
        {
            // Tasks are disposed in the finally block, so this happens both after a clean wait and
            // after logged failures.
            foreach (var task in childSearchTasks)
            {
                task.Dispose();
            }
        }
    }

    private static void ChildSearchTask(string host, ILdapSearch search, ConcurrentBag<string> visitedHosts)
    {
        try
        {
            // The referred host is reached on the same port as the original connection.
            var identifier = new LdapDirectoryIdentifier(host, search.Context.ConnectionInfo.Port);

            using var connection = search.Context.CreateLdapConnection(identifier);

            // The connection's reported host name may differ from the referred name. That name is
            // checked against the bag separately below.
            var visitedHost = connection.SessionOptions.HostName.ToUpperInvariant();

            // The referred host itself was marked as visited by the caller; only a connection
            // that reached another, already visited host is skipped.
            if (visitedHost != host && visitedHosts.Contains(visitedHost))
            {
                return;
            }

            visitedHosts.Add(visitedHost);

            // The recursion ends when a search succeeds, when no new hosts remain, or when a
            // DirectoryServiceException is caught.
            var succeeded = StartSearch(search, connection, out var childResponse);

            if (succeeded)
            {
                return;
            }

            // Perform search in referring host recursively.
            BeginReferringSearch(search, childResponse, visitedHosts);
        }
        catch (DirectoryServiceException ex)
        {
            // Logging and swallowing this exception type lets sibling referral tasks go on. Any
            // other exception reaches Task.WaitAll instead.
            search.Context.Trace.LogWarning(string.Format(CultureInfo.InvariantCulture,
                "WARN: Try check LDAP response Follow Referral failed, error{0}", ex.Message));
        }
    }

    private static bool StartSearch(ILdapSearch search, LdapConnection currentConnection, out SearchResponse response,
        string distinguishedName = null, SearchScope searchScope = SearchScope.Subtree)
    {
        // A null DN means use the search's default DN for this connection.
        distinguishedName ??= search.GetDefaultDistinguishedName(currentConnection);
        var ldapFilter = search.LdapFilter;
        // Only a caller's Base survives this line. For example, DoSearch passes the default
        // Subtree, which is replaced by search.SearchScope, whatever that is.
        searchScope = searchScope == SearchScope.Base ? searchScope : search.SearchScope;
        var attributes = search.SearchAttributeList;

        var request = new SearchRequest(distinguishedName,
            ldapFilter,
            searchScope,
            attributes);

        // With chasing on, the connection also follows external and subordinate referrals itself.
        currentConnection.SessionOptions.ReferralChasing = search.ChaseReferrals
            ? ReferralChasingOptions.External | ReferralChasingOptions.Subordinate
            : ReferralChasingOptions.None;

        if (currentConnection.AuthType == AuthType.Anonymous)
        {
            try
            {
                // Must specify null credential to avoid a logon failure.
                currentConnection.Credential = null;
                currentConnection.Bind();
            }
            catch (InvalidOperationException ex)
            {
                search.Context.Trace.LogError(ex, ex.Message);
                // An InvalidOperationException from the anonymous bind is logged, AuthType is
                // switched to Basic, and the search continues. Any other bind exception is logged
                // and rethrown.
                currentConnection.AuthType = AuthType.Basic;
            }
            catch (Exception ex)
            {
                search.Context.Trace.LogError(ex, ex.Message);
                throw;
            }
        }

        // The start time is used only to report the elapsed milliseconds in the trace line.
        var startSearchTime = DateTime.Now;
        ICollection<SearchResultEntry> entries = null;

        // Paging is used only for Active Directory without referral chasing. Every other case
        // sends a single request.
        if (search.Context.ConnectionInfo.ProviderType == ContextProviderType.ActiveDirectory && !search.ChaseReferrals)
        {
            entries = PerformPagedSearch(request, currentConnection, out response);
        }
        else
        {
            response = currentConnection.SendRequest(request) as SearchResponse;

            if (response is not null && response.Entries is not null)
            {
                // The entries are copied into a collection. If the response or its Entries is
                // null, entries stays null and the log shows got(0).
                entries = [.. response.Entries.Cast<SearchResultEntry>()];
            }
        }

        var duration = DateTime.Now - startSearchTime;

        var logMessage = string.Format(CultureInfo.InvariantCulture,
            "LDAP: {0} host({1}); request([{2}],[{3}],[{4}],[{5}]); response({6} ms): got({7})", search.GetType().Name,
            currentConnection.SessionOptions.HostName, distinguishedName ?? string.Empty, ldapFilter, searchScope,
            attributes is null ? string.Empty : string.Join(";", attributes), duration.TotalMilliseconds,
            entries is null ? 0 : entries.Count);

        search.Context.Trace.LogTrace(logMessage);

        // The search itself decides whether the result is valid. A false return is what triggers
        // referral chasing in the callers.
        return search.CheckSearchResponseWithValidResult(entries, currentConnection);
    }

    private static ICollection<SearchResultEntry> PerformPagedSearch(SearchRequest request, LdapConnection currentConnection,
        out SearchResponse response)
    {
        var results = new List<SearchResultEntry>();
        // Asks the server for pages of up to 500 entries.
        var pageRequestControl = new PageResultRequestControl(500);
        request.Controls.Add(pageRequestControl);
        do
        {
            response = currentConnection.SendRequest(request) as SearchResponse;
            foreach (var control in response.Controls)
            {
                if (control is PageResultResponseControl prrc)
                {
                    // The server's cookie is copied into the reused request control, so the next
                    // SendRequest fetches the following page. For 1200 matches the loop would
                    // gather 500, 500 and 200 before an empty cookie ends it.
                    pageRequestControl.Cookie = prrc.Cookie;
                    break;
                }
            }
            results.AddRange(response.Entries.Cast<SearchResultEntry>());
        } while (pageRequestControl.Cookie.Length != 0);

        // The response out parameter holds only the last page's response.
        return results;
    }
}
