/*
 * Carries a user name and password for login; isValid accepts it only when both are non-null and
 * non-empty.
 */
namespace Cognex.CNSM.Service.Models
{
    public class LoginRequest
    {
        public string User { get; set; }
        public string Password { get; set; }

        public bool isValid()
        {
            if(string.IsNullOrEmpty(User))
            {
                return false;
            }

            if(string.IsNullOrEmpty(Password))
            {
                return false;
            }

            return true;
        }
    }
}
