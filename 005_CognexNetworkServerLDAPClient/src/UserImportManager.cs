using System;
using System.Collections.Generic;
using System.Linq;
using Cognex.NetworkServer.ServiceBase.Internal;
using System.DirectoryServices.Protocols;

namespace Cognex.NetworkServer.LDAP.Client
{
    /// <summary>
    /// This class defines the methods and properties that are available for obtaining users from an external user directory.
    /// </summary>
    /// <remarks>
    /// <para>A user in the cognex user directory maps the login fields entered at the cognex reader to a corresponding record in an external user directory. The cognex reader authenticates the login credentials that the operator types in with the external directory and assigns the permissions and roles found in the authenticated user's cognex user record. A cognex user is used to add an external username, domain, dn or any combination to the roles that grant or restrict the rights for that user to at the reader.</para>
    /// <para>A user import list is a list of cognex users imported from an online external user directory for one import configuration. The GetUsers method allows the NetworkManager to retrieve a complete list of cognex users from the external directory corresponding to the defined import configuration.</para>
    /// </remarks>
    public class UserImportManager : ManagerBase, IUserImporter
    {
        #region Client-only Private Constants

        private const string UserFilter = "(objectClass=user)";
        /// <summary>
        /// The configured filter is wrapped in its own parentheses, so it must be given without
        /// outer ones. For example, "department=Sales" becomes
        /// "(&amp;(objectClass=user)(department=Sales))".
        /// </summary>
        private const string AndFilterFormat = "(&{0}({1}))";
        // AD can only return 1000 results while LDS up to 1500 with PagedSearchResultsControl
        private const int UserSearchPageSize = 100;

        #endregion
        #region Public Methods

        /// <summary>
        /// Gets users from the external user directory.
        /// </summary>
        /// <returns>A types.userimportlist containing users from the external directory.</returns>
        public List<User> GetUsers(UserImportConnectionConfig importConnectionConfig)
        {
            // All pages are fetched from every search base before sorting. The order comes from
            // User's default comparer.
            using (LDAPConnection userImportConn = LDAPConnectionFactory.GetUserImportConnection(importConnectionConfig))
            {
                List<User> userList = new List<User>();
                // Only these three attributes are requested, and AdEntryToUser reads exactly
                // these.
                string[] attributes = { importConnectionConfig.LoginAttribute, importConnectionConfig.SurnameAttribute, importConnectionConfig.GivenNameAttribute };
                GetOrderedUsersAndCount(userImportConn, importConnectionConfig, attributes, userList);
                return new List<User>(userList.OrderBy(user => user));
            }
        }

        /// <summary>
        /// The page number is zero-based and must lie from 0 to GetUsersPageCount - 1. With 250
        /// users, page 2 returns GetRange(200, 50). A later page makes the count negative, and
        /// GetRange throws.
        /// </summary>
        public List<User> GetUsersPage(UserImportConnectionConfig importConnectionConfig, int page)
        {
            using (LDAPConnection userImportConn = LDAPConnectionFactory.GetUserImportConnection(importConnectionConfig))
            {
                List<User> userList = new List<User>();
                string[] attributes = { importConnectionConfig.LoginAttribute, importConnectionConfig.SurnameAttribute, importConnectionConfig.GivenNameAttribute };
                // Each page request repeats the full directory search, so pages only line up if
                // the directory is unchanged between calls.
                GetOrderedUsersAndCount(userImportConn, importConnectionConfig, attributes, userList);
                userList = new List<User>(userList.OrderBy(user => user));
                return userList.GetRange(page * UserSearchPageSize, Math.Min(UserSearchPageSize, userList.Count - page * UserSearchPageSize));
            }
        }

        public int GetUsersPageCount(UserImportConnectionConfig importConnectionConfig)
        {
            using (LDAPConnection userImportConn = LDAPConnectionFactory.GetUserImportConnection(importConnectionConfig))
            {
                // With a null result list, entries are counted but not converted to users.
                return GetOrderedUsersAndCount(userImportConn, importConnectionConfig, null, null);
            }
        }

        /// <summary>
        /// This returns the number of pages of UserSearchPageSize entries, not the number of users.
        /// It adds to result when a list is given.
        /// </summary>
        private int GetOrderedUsersAndCount(
            LDAPConnection conn,
            UserImportConnectionConfig importConnectionConfig,
            string[] attributes,
            List<User> result)
        {
            int usersCount = 0;
            string filter = GetFilter(importConnectionConfig);
            List<string> searchBaseList = GetSearchBaseList(importConnectionConfig, conn);
            foreach (string searchBase in searchBaseList)
            {
                SearchRequest searchRequest = new SearchRequest(searchBase, filter, SearchScope.Subtree, attributes);
                // The server returns at most UserSearchPageSize entries per round trip, together
                // with a cookie for the rest.
                PageResultRequestControl pageControl = new PageResultRequestControl(UserSearchPageSize);
                searchRequest.Controls.Add(pageControl);
                while (true)
                {
                    SearchResponse searchResponse = SendSearchRequest(searchRequest, conn);
                    // The first response control is taken to be the paging response to the control
                    // added above.
                    PageResultResponseControl pageResponse = (PageResultResponseControl)searchResponse.Controls[0];
                    usersCount += searchResponse.Entries.Count;
                    if (result != null)
                    {
                        foreach (SearchResultEntry entry in searchResponse.Entries)
                        {
                            User user = AdEntryToUser(entry, importConnectionConfig);
                            result.Add(user);
                        }
                    }
                    // A null or empty cookie marks the last page for this search base.
                    if (pageResponse.Cookie == null || pageResponse.Cookie.Length == 0)
                    {
                        break;
                    }
                    // The cookie is set on the same control that the request already holds, so the
                    // next send continues where this page ended.
                    pageControl.Cookie = pageResponse.Cookie;
                }
            }
            // This is a ceiling division over users from all search bases: 0 gives 0, 100 gives 1,
            // 101 gives 2, 250 gives 3.
            return usersCount == 0 ? 0 : (usersCount - 1) / UserSearchPageSize + 1;  // pages count
        }

        private List<string> GetSearchBaseList(
            UserImportConnectionConfig importConnectionConfig,
            LDAPConnection conn)
        {
            List<string> searchBaseList;
            // Without a configured base, every naming context listed by the root entry (empty DN,
            // base scope) is searched in turn.
            if (string.IsNullOrEmpty(importConnectionConfig.SearchBase))
            {
                SearchRequest namingContextsSearchRequest = new SearchRequest(
                        "",
                        "(objectClass=*)",
                        SearchScope.Base,
                        new string[] { "namingContexts" });
                SearchResponse namingContextsSearchResponse = SendSearchRequest(namingContextsSearchRequest, conn);
                searchBaseList = GetAttributeValues(namingContextsSearchResponse.Entries[0].Attributes["namingContexts"]);
            }
            else
            {
                searchBaseList = new List<string> { importConnectionConfig.SearchBase };
            }
            return searchBaseList;
        }

        private string GetFilter(UserImportConnectionConfig importConnectionConfig)
        {
            // An empty or null filter leaves only the user object class check.
            return string.IsNullOrEmpty(importConnectionConfig.Filter) ? UserFilter : string.Format(AndFilterFormat, UserFilter, importConnectionConfig.Filter);
        }

        /// <summary>
        /// RemoteAuthUser takes the entry's full DN. RemoteAuthDomain comes from the configuration,
        /// not from the entry.
        /// </summary>
        private User AdEntryToUser(SearchResultEntry entry, UserImportConnectionConfig importConnectionConfig)
        {
            string login = GetAttributeFirstValue(entry.Attributes[importConnectionConfig.LoginAttribute]);
            string surname = GetAttributeFirstValue(entry.Attributes[importConnectionConfig.SurnameAttribute]);
            string givenName = GetAttributeFirstValue(entry.Attributes[importConnectionConfig.GivenNameAttribute]);
            return new User
            {
                Login = login,
                Surname = surname,
                GivenName = givenName,
                RemoteAuthUser = entry.DistinguishedName,
                RemoteAuthDomain = importConnectionConfig.Domain
            };
        }

        #endregion
    }
}
