/*
 * Holds the outcome of a user authentication: the user name, granted privileges, a login timeout
 * and whether a password change is due.
 */
using System;
using System.Collections.Generic;

namespace Cognex.CNSM.Models.CNS
{
    public class AuthenticationResponse
    {
        public bool ChangePasswordOnNextLogon { get; set; }
        public int LoginTimeout { get; set; }
        public List<String> Privileges { get; set; }
        public string UserName { get; set; }

        public AuthenticationResponse()
        {
            this.Privileges = new List<String>();
        }
    }
}
