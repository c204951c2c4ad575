/*
 * Builds the authorization state for one login on one device. When a password is supplied, it
 * loads the user record and picks the user level from the permission whose entity matches the
 * device. It then fills Core with that level's login timeout, the privilege names from that level,
 * and the password-reset flag, which is set only for users without a RemoteAuthUser. Without a
 * password the context is anonymous and nothing is loaded. Authenticated is set to true in both
 * cases.
 */
using Cognex.NetworkServer.ServiceBase.Internal;
using System.Collections.Generic;

namespace Cognex.NetworkServer.ControlService.Application.Security
{
    public class UserContext
    {
        private readonly IUserLevels _userLevels;
        private readonly IUsers _users;
        private readonly object _lockObject = new object();
        public AuthorizedUser Core { get; } = new AuthorizedUser();

        public UserContext(IUsers users, IUserLevels userLevels, string device, UserCredentials credentials)
        {
            lock (_lockObject)
            {
                _users = users;
                _userLevels = userLevels;

                CurrentDevice        = device;
                Core.UserName        = credentials.Login;
                if (!string.IsNullOrEmpty(credentials.Password))
                {
                    PopulateUserContext();
                    Anonymous = false;
                }
                else
                {
                    Anonymous = true;
                }

                Authenticated = true;
            }
        }
        
        public bool Anonymous { get; }

        public bool Authenticated { get; }
        
         /// <summary>
         /// Empty when no user record was loaded, as in an anonymous context.
         /// </summary>
         public string Password => CurrentUser == null ? "" : CurrentUser.Password;

        public User CurrentUser { get; private set; }

        public UserLevel CurrentUserLevel { get; private set; }

        public string CurrentDevice { get;  }  

        public List<CognexPermission> Permissions => CurrentUser == null ? new List<CognexPermission>() : CurrentUser.Permissions;

        private void PopulateUserContext()
        {
            //Find user
            CurrentUser = _users.GetUserByLogin(Core.UserName);

            //Cache some user info
            Core.ChangePasswordOnNextLogon = CurrentUser.RequirePasswordReset && string.IsNullOrEmpty(CurrentUser.RemoteAuthUser);

            //Go through all cognex permissions on the user record for the device we want to act on
            foreach (var permission in Permissions)
            {
                // Each matching permission overwrites the level, the timeout and the privilege
                // list, so when several entries match the device the last one wins.
                if(permission.EntityRef == CurrentDevice)
                {
                    //Find UserLevel
                    CurrentUserLevel = _userLevels.GetUserLevelByID(permission.UserLevelRef);

                    //Set timeout for User
                    Core.LoginTimeout = CurrentUserLevel.LoginTimeout;

                    ParseIndividualPrivileges();
                }
            }
       }

        private void ParseIndividualPrivileges()
        {
            Core.Privileges = new List<string>();

            foreach (var privilege in CurrentUserLevel.PrivilegesModify)
            {
                // Only the first comma-separated part of each entry is kept, and only when its key
                // is cn. For example "cn=MANAGE,ou=p" adds "MANAGE", while "ou=x,cn=y" adds
                // nothing.
                var keyValuePair = privilege.Split(',')[0].Split('=');

                if (keyValuePair[0] == "cn")
                {
                    Core.Privileges.Add(keyValuePair[1]);
                }
            }
        }

    }
}
