/*
 * Process-wide static store for the current user, the credentials and a CDSException switch; every
 * reader in the process shares the same values.
 */
using System;


namespace Cognex.NetworkServer.ServiceBase.Internal
{
    public static class Session
    {

        #region current session - user 	
        private static AuthorizedUser _currentUser = null;
        public static AuthorizedUser CurrentUser
        {
            get
            {
                // With no user set, each read returns a fresh AuthorizedUser that is not stored,
                // so changes made to it are lost.
                return _currentUser ?? new AuthorizedUser();
            }
            set
            {
                _currentUser = value;
            }
        }
        #endregion

        #region Username
        /// <summary>
        /// Both credentials start as "default" until a caller sets them.
        /// </summary>
        private static string _username = "default";
        public static string UserName
        {
            get { return _username; }
            set { _username = value; }
        }
        #endregion

        #region Password
        private static string _password = "default";
        public static string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        #endregion


        #region Use CDS Exception
        /// <summary>
        /// Off until a caller sets it.
        /// </summary>
        private static bool _useCDSException = false;

        public static bool UseCDSException
        {
            get { return _useCDSException; }
            set { _useCDSException = value; }
        }
        #endregion
    }
}
