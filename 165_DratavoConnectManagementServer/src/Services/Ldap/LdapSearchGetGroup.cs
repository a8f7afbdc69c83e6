/*
 * Base for group searches. It puts the configured group attribute names into the request and turns
 * each returned entry into a GroupPrincipal. DoSearch calls CheckSearchResponseWithValidResult
 * once for each host it queries, and referral child tasks may make these calls concurrently.
 * Groups from every host therefore collect in one concurrent bag, which SearchResult copies out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using Serilog;
using Dratavo.Connect.Directories.Models;
using Dratavo.Connect.Directories.Schema;

namespace Dratavo.Connect.ManagementServer.Services.Ldap
{
    public abstract class LdapSearchGetGroup : LdapSearchBase
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType!);
        private readonly ConcurrentBag<GroupPrincipal> _searchResult = new ConcurrentBag<GroupPrincipal>();

        protected LdapSearchGetGroup(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            if (searchObject == null)
            {
                throw new ArgumentNullException(nameof(searchObject));
            }

            // advanced
            if (searchObject.StartsWith("expression:", StringComparison.OrdinalIgnoreCase))
            {
                // The prefix is matched without regard to case and marks a raw filter expression.
                // For "expression:(cn=x)", SearchString becomes "(cn=x)", which derived classes
                // then format into their filters.
                SearchString = searchObject.Substring("expression:".Length);
            }

            var groupAttributes = Context.Schema.GroupAttributes;
            var attributes = new List<string?>
            {
                groupAttributes.IdAttributeName,
                groupAttributes.AccountNameAttributeName,
                groupAttributes.EmailAttributeName,
                groupAttributes.CommonNameAttributeName,
                groupAttributes.GuidAttributeName
            };
            attributes.AddRange(groupAttributes.CustomAttributeNames);

            // Unset names are dropped and repeats are collapsed using case-sensitive default
            // equality, so if the id and guid attributes share one name it is requested only once.
            SearchAttributeList = attributes
                .Where(s => !string.IsNullOrEmpty(s))
                .Distinct()
                .ToArray()!;
        }

        public override bool ChaseReferrals => Context.ConnectionInfo.FollowReferrals;

        /// <summary>
        /// Each read builds a new list, so a list already taken does not show groups added to the
        /// bag later.
        /// </summary>
        protected internal List<GroupPrincipal> SearchResult => _searchResult.ToList();

        public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry>? response, LdapConnection currentConnection)
        {
            // An empty entry list fails at once. A null list skips the loop and also returns
            // false.
            if (response is { Count: 0 })
            {
                return false;
            }

            var result = false;
            if (response is not null)
            {
                foreach (var entry in response)
                {
                    if (entry is null)
                    {
                        continue;
                    }

                    try
                    {
                        // One loaded group is enough for success. An entry whose loading throws
                        // ArgumentNullException is logged and skipped, while any other exception
                        // propagates out of the check.
                        var group = LoadGroupPrincipal(entry);
                        result = true;
                        _searchResult.Add(group);
                    }
                    catch (ArgumentNullException exception)
                    {
                        Log.Error(exception, "Failed to check a search responseW");
                    }
                }
            }

            return result;
        }

        private GroupPrincipal LoadGroupPrincipal(SearchResultEntry entry)
        {
            var groupAttributes = Context.Schema.GroupAttributes;
            // The sid and guid come from the context helpers and the other fields from the first
            // value of each schema attribute; the string casts pass a null value through
            // unchanged.
            var group = new GroupPrincipal(
                Context.GetGroupSid(entry)!,
                entry.DistinguishedName!,
                (string)entry.GetFirstValue(groupAttributes.AccountNameAttributeName)!,
                (string)entry.GetFirstValue(groupAttributes.CommonNameAttributeName)!,
                (string)entry.GetFirstValue(groupAttributes.EmailAttributeName)!,
                Context.GetGroupGuid(entry));

            // Custom values are stored under their schema names, and null names are skipped, just
            // as the constructor left them out of the request.
            foreach (var attribute in groupAttributes.CustomAttributeNames.Where(a => a != null))
            {
                var value = (string)entry.GetFirstValue(attribute);
                group.CustomAttributes.Add(attribute, value);
            }

            return group;
        }
    }
}
