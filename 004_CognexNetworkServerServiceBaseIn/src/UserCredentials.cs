/*
 * Serializable login and password pair, sent as the body of the local-user password change; Clone
 * returns a new object holding the same two strings.
 */
using System;
using System.Runtime.Serialization;

using Cognex.NetworkServer.ServiceBase.Internal.Interfaces;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    [DataContract]
    public class UserCredentials : ICloneable<UserCredentials>
    {
        public UserCredentials(String login, String password)
            : base()
        {
            this.Login = login;
            this.Password = password;
        }

        /// <summary>
        /// Leaves Login and Password null; Clone uses it through an object initializer that fills
        /// both.
        /// </summary>
        public UserCredentials()
            : base()
        {
        }

        [DataMember]
        public String Login { get; set; }

        [DataMember]
        public String Password { get; set; }

        #region ICloneable<UserCredentials> Members

        public UserCredentials Clone()
        {
            return new UserCredentials()
            {
                Login = this.Login,
                Password = this.Password
            };
        }

        #endregion
    }
}
