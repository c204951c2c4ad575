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

            var u = Encoding.UTF8.GetString(usernameBytes);
            var p = Encoding.UTF8.GetString(passwordBytes);

            var t = Environment.TickCount;

            Console.WriteLine("Authenticating username at the service : " + u);

            var userContext = SessionManager.GetUserContext(new UserCredentials(u, p));

           if (userContext != null && userContext.Authenticated)
           {
               Console.WriteLine("Successful authentication." + u + " #" +  SessionManager.Count +  " logged on in : " + (Environment.TickCount - t) + "ms");
               return;
            }

           Console.WriteLine("Authentication failed");
           throw new WebFault(String.Format("Validation failed for user {0}", u));
        }
    }
}
