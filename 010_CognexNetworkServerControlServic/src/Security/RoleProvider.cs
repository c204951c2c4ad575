/*
 * Answers ASP.NET role checks from the contexts SessionManager caches at login: a user without a
 * cached context is in no role and has none.
 */
using System;

namespace Cognex.NetworkServer.ControlService.Application.Security
{
    /// <summary>
    /// A user's roles are the privileges (cn values) the user's level holds here (PrivilegeTree);
    /// the empty role, which some operations demand, is any logged-in user. Roles are read-only.
    /// </summary>
    public class RoleProvider : System.Web.Security.RoleProvider
    {
        /// <summary>
        /// This is the default name; it can be set like any RoleProvider property.
        /// </summary>
        public override string ApplicationName { get; set; } = "CognexNetworkServer";

        public override bool IsUserInRole(string username, string roleName)
        {
            var context = SessionManager.GetUserContext(username);
            // For a cached user, a null or empty roleName is always true, and any other name is
            // decided by HasPrivilege. After SetDirty or Dirty the same user fails every check
            // until logging in again.
            return context != null && (string.IsNullOrEmpty(roleName) || context.Core.HasPrivilege(roleName));
        }

        public override string[] GetRolesForUser(string username)
        {
            var context = SessionManager.GetUserContext(username);
            // Returns an empty array, never null, for a user who is not logged in.
            return context == null ? new string[0] : context.Core.Privileges.ToArray();
        }

        /// <summary>
        /// This member and each one below throw NotSupportedException: roles can't be created,
        /// assigned or listed through this provider.
        /// </summary>
        public override void CreateRole(string roleName)
        {
            throw new NotSupportedException();
        }

        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
        {
            throw new NotSupportedException();
        }

        public override bool RoleExists(string roleName)
        {
            throw new NotSupportedException();
        }

        public override void AddUsersToRoles(string[] usernames, string[] roleNames)
        {
            throw new NotSupportedException();
        }

        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
        {
            throw new NotSupportedException();
        }

        public override string[] GetUsersInRole(string roleName)
        {
            throw new NotSupportedException();
        }

        public override string[] GetAllRoles()
        {
            throw new NotSupportedException();
        }

        public override string[] FindUsersInRole(string roleName, string usernameToMatch)
        {
            throw new NotSupportedException();
        }
    }
}
