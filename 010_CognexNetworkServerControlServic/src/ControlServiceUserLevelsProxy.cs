/*
 * Wraps an IUserLevels implementer under the shared static read lock, turning implementer
 * exceptions into HandleException plus a fallback (-1, null or an empty list). After a successful
 * add/update or delete it calls SessionManager.Dirty, so a change to user levels is signalled to
 * the session layer. Every call except GetLastChange and the audit callbacks demands
 * NETWORKSERVER.MANAGE. The On* callbacks send "AddUserLevel", "UpdateUserLevel" and
 * "DeleteUserLevel" audit method calls.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Cognex.NetworkServer.ControlService.Application.Audit;
using Cognex.NetworkServer.ControlService.Application.Security;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.ControlService.Application
{
    internal class ControlServiceUserLevelsProxy : ControlServiceProxyBase, IUserLevels
    {
        public ControlServiceUserLevelsProxy(IUserLevels implementer)
        {
            // The implementer isn't null-checked; a null one makes every wrapped call fail into
            // its fallback.
            _userLevelsImplementer = implementer;
        }

        public long GetLastChange()
        {
            // Shared with all other proxies through the static lock in ControlServiceProxyBase.
            _rwLock.EnterReadLock();
            try
            {
                return _userLevelsImplementer.GetLastChange();
            }
            catch (Exception ex)
            {
                HandleException(ex);
                // Returns -1 on failure, matching the privileges proxy but not the products and
                // security proxies, which return 0.
                return -1;
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The role is demanded on entry, outside the try, so an unauthorised call never reaches
        /// the implementer or SessionManager.Dirty.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public void AddUpdateUserLevels(List<UserLevel> userLevels)
        {
            _rwLock.EnterReadLock();
            try
            {
                _userLevelsImplementer.AddUpdateUserLevels(userLevels);
                // Runs only if the implementer returned normally; when it throws, the catch skips
                // this, so sessions are not marked dirty after a failed update.
                SessionManager.Dirty();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public void DeleteUserLevel(string id)
        {
            _rwLock.EnterReadLock();
            try
            {
                _userLevelsImplementer.DeleteUserLevel(id);
                // As with add/update, the dirty mark follows only a delete the implementer
                // completed without throwing.
                SessionManager.Dirty();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public void DeleteUserLevelSL(string id)
        {
            // Forwards to DeleteUserLevel, so the lock, the dirty mark and error handling all come
            // from there.
            DeleteUserLevel(id);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public UserLevel GetUserLevelByID(string id)
        {
            _rwLock.EnterReadLock();
            try
            {
                return _userLevelsImplementer.GetUserLevelByID(id);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // Reached only after an exception, since a successful lookup returns inside the try.
            return null;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public UserLevel GetUserLevelByName(string name)
        {
            _rwLock.EnterReadLock();
            try
            {
                return _userLevelsImplementer.GetUserLevelByName(name);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            return null;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public List<UserLevel> GetUserLevels()
        {
            _rwLock.EnterReadLock();
            try
            {
                // Writes the current session to the console before each read. The null-conditional
                // prints just the prefix when there is no current session.
                Console.WriteLine("<------------AUDIT: " + SessionManager.CurrentSession?.ToString());
                return _userLevelsImplementer.GetUserLevels();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // Failure returns a new empty list rather than null.
            return new List<UserLevel>();
        }

        /// <summary>
        /// Audit callbacks take no lock or role demand and pass status through unchanged.
        /// </summary>
        public void OnUserLevelCreate(UserLevel userLevel, string status)
        {
            var userLevelParam = new AuditMsgMethodParam("userLevel", userLevel);
            var methodCall = new AuditMsgMethodCall("AddUserLevel", new List<AuditMsgMethodParam> { userLevelParam }, status);

            SendAuditMsg(methodCall);
        }

        public void OnUserLevelChange(UserLevel oldUserLevel, UserLevel newUserLevel, string status)
        {
            var oldUserLevelParam = new AuditMsgMethodParam("oldUserLevel", oldUserLevel);
            var newUserLevelParam = new AuditMsgMethodParam("newUserLevel", newUserLevel);
            // One "UpdateUserLevel" entry carries both values, old first and new second.
            var methodCall = new AuditMsgMethodCall("UpdateUserLevel", new List<AuditMsgMethodParam> { oldUserLevelParam, newUserLevelParam }, status);

            SendAuditMsg(methodCall);
        }

        public void OnUserLevelRemove(UserLevel userLevel, string status)
        {
            var userLevelParam = new AuditMsgMethodParam("userLevel", userLevel);
            var methodCall = new AuditMsgMethodCall("DeleteUserLevel", new List<AuditMsgMethodParam> { userLevelParam }, status);

            SendAuditMsg(methodCall);
        }

        /// <summary>
        /// The user-level implementer behind every forwarded call, set once at construction.
        /// </summary>
        private readonly IUserLevels _userLevelsImplementer;
    }
}
