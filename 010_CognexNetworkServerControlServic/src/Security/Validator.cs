/*
 * WCF user name and password validator. It returns without checking when login is disabled in
 * SolutionConfiguration or the password is blank. Otherwise it re-reads both strings as UTF-8,
 * asks SessionManager for a user context, and throws WebFault unless an authenticated context
 * comes back.
 */
using System;
using System.IdentityModel.Selectors;
using System.Text;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ControlService.Application.Security
{
    class Validator : UserNamePasswordValidator
    {
        public override void Validate(string username, string password)
        {
            if(!SolutionConfiguration.LOGIN || string.IsNullOrWhiteSpace(password))
            {
                return;
            }

            //Passwords as received seem to be ASCII, but try to treat them as UTF-8
            var usernameBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(username);
            var passwordBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(password);

            // Each char is turned back into its Latin-1 byte and the bytes are decoded as UTF-8.
            // For example "Ã©" (0xC3 0xA9) becomes "é", and plain ASCII is unchanged.
            var decodedUsername = Encoding.UTF8.GetString(usernameBytes);
            var decodedPassword = Encoding.UTF8.GetString(passwordBytes);

            var startTicks = Environment.TickCount;

            Console.WriteLine("Authenticating username at the service : " + decodedUsername);

            var userContext = SessionManager.GetUserContext(new UserCredentials(decodedUsername, decodedPassword));

           if (userContext != null && userContext.Authenticated)
           {
               Console.WriteLine("Successful authentication." + decodedUsername + " #" +  SessionManager.Count +  " logged on in : " + (Environment.TickCount - startTicks) + "ms");
               return;
            }

           Console.WriteLine("Authentication failed");
           throw new WebFault(String.Format("Validation failed for user {0}", decodedUsername));
        }
    }
}
