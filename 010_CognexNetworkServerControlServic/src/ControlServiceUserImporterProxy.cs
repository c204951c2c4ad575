/*
 * Wraps an IUserImporter implementer, forwarding user listing and paging for an import connection
 * configuration. Unlike the other proxies, it takes no lock and sends no audit messages. Each call
 * demands NETWORKSERVER.MANAGE, delegates, and on an exception calls HandleException and returns
 * an empty list or 0.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.ControlService.Application
{
    internal class ControlServiceUserImporterProxy : ControlServiceProxyBase, IUserImporter
    {
        public ControlServiceUserImporterProxy(IUserImporter implementer)
        {
            _userImporterImplementer = implementer;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public List<User> GetUsers(UserImportConnectionConfig importConnectionConfig)
        {
            // No read lock is taken, so these calls run alongside lock holders in the other
            // proxies.
            try
            {
                return _userImporterImplementer.GetUsers(importConnectionConfig);
            }
            catch(Exception ex)
            {
                HandleException(ex);
            }

            // Reached only on failure; callers get an empty list rather than null.
            return new List<User>();
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public List<User> GetUsersPage(UserImportConnectionConfig importConnectionConfig, int page)
        {
            try
            {
                // The configuration and page are passed through unchanged; neither is checked
                // here.
                return _userImporterImplementer.GetUsersPage(importConnectionConfig, page);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return new List<User>();
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public int GetUsersPageCount(UserImportConnectionConfig importConnectionConfig)
        {
            try
            {
                return _userImporterImplementer.GetUsersPageCount(importConnectionConfig);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            // A failure reports zero pages, the same value an empty source would give.
            return 0;
        }

        /// <summary>
        /// The importer every call forwards to, fixed at construction.
        /// </summary>
        private readonly IUserImporter _userImporterImplementer;
    }
}
