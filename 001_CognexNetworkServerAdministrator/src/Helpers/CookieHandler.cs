using System;
using System.Windows.Browser;

namespace Cognex.NetworkServer.Administrator.Client.Helpers
{
    public class CookieHandler
    {
        // Writes a cookie
        public static void SetCookie(string key, string value)
        {
            // The value must not contain ';' or '=', or GetCookie cannot read it back. No expiry
            // is set, so the browser keeps the cookie only for the session.
            string cookie = key + "=" + value;

            //use scriptobject dynamic feature to set the cookie property of html page
            HtmlPage.Document.SetProperty("cookie", cookie);
        }

        // Reads a cookie and returns the corresponding value
        public static string GetCookie(string key)
        {
            string[] cookies = HtmlPage.Document.Cookies.Split(';');
            foreach (string c in cookies)
            {
                //Often the string begins with a space. Always trim that first.
                string[] tokens = c.TrimStart(' ').Split('=');
                // A value containing '=' splits into more than two tokens and is never matched.
                // The first matching name wins.
                if (tokens.Length == 2 && tokens[0] == key)
                {
                    return tokens[1];
                }
            }
            return null;
        }
    }
}
