/*
 * A plain login name and password pair, with no validation of its own.
 */
namespace Cognex.CNSM.Service.Models
{
    public class UserCredentials
    {

        public string Login { get; set; }

        public string Password { get; set; }
    }
}
