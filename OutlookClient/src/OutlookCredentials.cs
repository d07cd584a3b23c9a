/*
 * Holds a user name and password as plain, mutable strings.
 */
using System.Security;
namespace OutlookClient
{
    public class OutlookCredentials
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
