/*
 * Reads entries from a directory server over LDAP and installs the site certificate authority that
 * the server publishes. Each public operation first calls Bind, which logs failures and returns
 * null rather than throwing. It then sends a base-scope search through SendSearchRequest and takes
 * one attribute value with GetAttributeFirstValue. InstallCertificate disposes its connection
 * first, then writes the certificate text to a temporary file and passes that file to the
 * certificate data controller obtained from RootDataCtrl.
 */
namespace Cognex.NetworkServer.Manager
{
    using System;
    using System.DirectoryServices.Protocols;
    using System.IO;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography.X509Certificates;

    public class LdapAccess
    {
        public static string TopLevel = "o=cognexRoot";
        public static string InternalUser = "cn=internal,ou=SecurityDirectory,o=cognexRoot";
        public static string InternalUserPassword = "<internal-user-password>";
        public static string SecurityOU = "ou=SecurityDirectory";

        /// <summary>
        /// The certificate search base is this value, then SecurityOU, then TopLevel, joined with
        /// commas.
        /// </summary>
        private const string SiteCerts = "cn=Certificates";

        // Site Attributes
        private const string SiteCAAttribute = "cognexSiteCA";
        /// <summary>
        /// IsSecondary reads this attribute from the top-level entry.
        /// </summary>
        private const string SecondaryAddress = "cognexSecondaryServerAddress";

        public bool IsSecondary(Uri ldapHost)
        {
            bool res = false;
            LdapConnection connection = Bind(ldapHost);
            if (connection != null)
            {
                // Base scope reads only the TopLevel entry itself, and the filter matches any
                // object class, so at most one entry is returned, carrying just the requested
                // attribute.
                SearchRequest searchRequest = new SearchRequest(TopLevel, "(objectClass=*)", SearchScope.Base, new string[] { SecondaryAddress });
                SearchResponse searchResponse = SendSearchRequest(searchRequest, connection);
                if (searchResponse.Entries.Count > 0)
                {
                    string secondaryAddress = GetAttributeFirstValue(searchResponse.Entries[0].Attributes[SecondaryAddress]);
                }
            }
            else
            {
                // A null connection means Bind has already logged the failure; throwing here
                // passes the failure on to the caller.
                throw new Exception();
            }

            return res;
        }

        // Gets the site certificate authority from the server and installs it
        public void InstallCertificate(Uri ldapHost)
        {
            LdapConnection conn = Bind(ldapHost);
            if (conn != null)
            {
                string certFromCDS = null;
                try
                {
                    // Yields "cn=Certificates,ou=SecurityDirectory,o=cognexRoot", the single entry
                    // whose CA attribute is read.
                    string searchBase = SiteCerts + "," + SecurityOU + "," + TopLevel;
                    SearchRequest searchRequest = new SearchRequest(
                        searchBase,
                        "(objectClass=*)",
                        SearchScope.Base,
                        new string[] { SiteCAAttribute });
                    SearchResponse searchResponse = SendSearchRequest(searchRequest, conn);
                    if (searchResponse.Entries.Count > 0)
                    {
                        certFromCDS = GetAttributeFirstValue(searchResponse.Entries[0].Attributes[SiteCAAttribute]);
                    }
                }
                catch (Exception ex)
                {
                    // The error is written to the Windows event log under the shared source and
                    // then rethrown to the caller.
                    System.Diagnostics.EventLog.WriteEntry(RootDataCtrl.EvtLogSource, string.Format("Read Certificate Error\n{0}", ex), System.Diagnostics.EventLogEntryType.Error);
                    throw ex;
                }
                finally
                {
                    // Runs on both success and failure, so the connection is closed before the
                    // certificate is installed and is never reused.
                    conn.Dispose();
                    conn = null;
                }

                // A missing entry and an entry without the attribute both leave the text null, and
                // both end in the exception below.
                if (!string.IsNullOrEmpty(certFromCDS))
                {
                    InstallCA(ldapHost, certFromCDS);
                }
                else
                {
                    throw new Exception("Certificate wasn't read from Cognex Network Server.");
                }
            }
            else
            {
                throw new Exception(string.Format("Couldn't connect to the Cognex Network Server.\n{0}", ldapHost));
            }
        }

        private void InstallCA(Uri uri, string certFromCDS)
        {
            // The temporary file is named after the host; for example, host "srv01" gives
            // "srv01.cer" in the user's temp folder.
            string fileName = Path.Combine(Path.GetTempPath(), uri.Host + ".cer");
            using (StreamWriter outputFile = File.CreateText(fileName))
            {
                outputFile.Write(certFromCDS);
            }
            
            CertificateDataCtrl certDataCtrl;
            // TryGetDataCtrl returns the cached controller or creates one through its registered
            // constructor; if none can be made, nothing is installed, but the file is still
            // deleted.
            if (RootDataCtrl.TryGetDataCtrl(out certDataCtrl))
            {
                certDataCtrl.InstallCA(fileName);
            }

            File.Delete(fileName);
        }

        private LdapConnection Bind(Uri ldapUrl, bool secureIt = false)
        {
            LdapConnection ldapCon = null;
            try
            {
                // Used only when the URI carries port 0; a secure bind uses the value one lower.
                int fallBackPort = 52442;
                if (secureIt)
                {
                    fallBackPort = 52441;
                }

                ldapCon = new LdapConnection(string.Format("{0}:{1}", ldapUrl.Host, (ldapUrl.Port == 0 ? fallBackPort : (ldapUrl.Port - (secureIt ? 1 : 0)))));
                // Protocol version 3 with basic authentication as the InternalUser DN; requests on
                // this connection time out after 15 seconds.
                ldapCon.SessionOptions.ProtocolVersion = 3;
                ldapCon.AuthType = AuthType.Basic;
                NetworkCredential cred = new NetworkCredential(InternalUser,
                                                               InternalUserPassword);
                ldapCon.Credential = cred;
                ldapCon.SessionOptions.VerifyServerCertificate = new VerifyServerCertificateCallback((con, cer) => { return true; });
                ldapCon.Timeout = TimeSpan.FromSeconds(15);
                if (secureIt)
                {
                    ldapCon.SessionOptions.SecureSocketLayer = true;
                }
                // Binding here means that connection and credential errors are caught below rather
                // than surfacing on the first search.
                ldapCon.Bind();
            }
            catch (Exception ldapEx)
            {
                // Any failure is logged, the partly built connection is disposed, and null is
                // returned, so callers test for null instead of catching.
                System.Diagnostics.EventLog.WriteEntry(RootDataCtrl.EvtLogSource, string.Format("LDAP Connection Error\n{0}", ldapEx), System.Diagnostics.EventLogEntryType.Error);
                if (ldapCon != null)
                {
                    ldapCon.Dispose();
                    ldapCon = null;
                }
            }

            return ldapCon;
        }

        protected string InternalUserDN(string username)
        {
            // For example, "reader" gives "cn=reader, ou=SecurityDirectory, o=cognexRoot"; unlike
            // the certificate search base, the parts here are joined with a comma and a space.
            return "cn=" + username + ", " + SecurityOU + ", " + TopLevel;
        }

        protected SearchResponse SendSearchRequest(SearchRequest searchRequest, LdapConnection conn)
        {
            SearchResponse searchResponse = (SearchResponse)conn.SendRequest(searchRequest);
            // Any result code other than Success yields null, so callers receive either a
            // successful response or null.
            if (ResultCode.Success != searchResponse.ResultCode)
            {
                return null;
            }
            else
            {
                return searchResponse;
            }
        }

        protected string GetAttributeFirstValue(DirectoryAttribute attribute)
        {
            string retVal = null;
            // Returns null when the attribute is absent or has no values; otherwise returns only
            // the first value, converted with ToString.
            if (attribute != null && attribute.Count > 0)
            {
                retVal = attribute[0].ToString();
            }
            return retVal;
        }
    }
}
