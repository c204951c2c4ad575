/*
 * Reads and writes the site's password policy and CA certificate in an LDAP directory. It works
 * through root connections from LDAPConnectionFactory and the request helpers of ManagerBase. The
 * policy is stored in two entries, "default policy" and "internal policy", under
 * ou=SecurityDirectory below the connection suffix. Reads fall back to 0 or false for missing
 * attributes. Writes replace attributes on an existing entry, or create the entry when the search
 * returns nothing. The CA certificate is one attribute on the Certificates entry, and each write
 * stamps the security directory's last-change time in a finally block, then reports the outcome
 * through the matching event.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Cognex.NetworkServer.ServiceBase;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.LDAP.Client
{
    /// <summary>
    /// This class defines the methods and properties that are available to get and change the security data for a system.
    /// </summary>
    public class SecurityManager : ManagerBase, ISecurity
    {
        #region Client Only Constants

        // default policy constants
        private const string PolicyName = "cn";
        /// <summary>
        /// Relative names of the two policy entries; each is placed as
        /// "cn=&lt;name&gt;,ou=SecurityDirectory,&lt;suffix&gt;".
        /// </summary>
        private const string DefaultPolicy = "default policy";
        private const string InternalPolicy = "internal policy";
        /// <summary>
        /// Attribute names read and written on the default policy entry, one for each matching
        /// CognexPasswordPolicy property.
        /// </summary>
        private const string PasswordAttribute = "pwdAttribute";
        private const string MaxAge = "pwdMaxAge";
        private const string MinAge = "pwdMinAge";
        private const string MinLength = "pwdMinLength";
        private const string ExpireWarning = "pwdExpireWarning";
        private const string LockoutDuration = "pwdLockoutDuration";
        private const string InHistory = "pwdInHistory";
        private const string MaxFailure = "pwdMaxFailure";
        private const string Lockout = "pwdLockout";
        private const string GraceAuthNLimit = "pwdGraceAuthNLimit";
        private const string FailureCountInterval = "pwdFailureCountInterval";
        private const string SafeModify = "pwdSafeModify";

        // internal policy constants
        private const string InternalPasswordAttribute = "pwdAttribute";
        /// <summary>
        /// These name the same LDAP attributes as the default constants above; they differ only in
        /// being applied to the internal policy entry, which carries just these four.
        /// </summary>
        private const string InternalMaxAge = "pwdMaxAge";
        private const string InternalMinLength = "pwdMinLength";
        private const string InternalLockout = "pwdLockout";
        /// <summary>
        /// Object classes given to a policy entry only when SetPasswordPolicy has to create it;
        /// both lists hold the same three classes.
        /// </summary>
        private static readonly object[] DefaultPolicyObjectClasses = { "top", "cognexPasswordPolicy", "pwdPolicy" };
        private static readonly object[] InternalPolicyObjectClasses = { "top", "cognexPasswordPolicy", "pwdPolicy" };

        // CA constants
        private const string CertificateDirName = "cn";
        /// <summary>
        /// The CA certificate is stored in the cognexSiteCA attribute of the entry cn=Certificates
        /// under the security directory.
        /// </summary>
        private const string CertificateDir = "Certificates";
        private const string CAData = "cognexSiteCA";

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the last change to the security container and its contents.
        /// </summary>
        /// <returns>Returns 0 if it does not have a timestamp (Never been changed via the Security Manager by any client).</returns>
        public long GetLastChange()
        {
            // This is the timestamp SetPasswordPolicy and SetCA write in their finally blocks, so
            // it moves after each of their attempts that opened a connection, successful or not.
            return GetLastChangeForDirectory(SecurityOU);
        }

        /// <summary>
        /// Gets the password policy.
        /// </summary>
        /// <returns>A types.passwordpolicy.</returns>
        public CognexPasswordPolicy GetPasswordPolicy()
        {
            // Starts from a fresh policy object; any property whose entry is not found keeps the
            // value this constructor gives it.
            CognexPasswordPolicy passwordPolicy = new CognexPasswordPolicy();

            using (LDAPConnection ldapConn = LDAPConnectionFactory.GetRootConnection(false))
            {
                // For a suffix of o=site this yields "cn=default
                // policy,ou=SecurityDirectory,o=site".
                string defaultPolicyDN = "cn=" + DefaultPolicy + "," + "ou=SecurityDirectory," + ldapConn.Suffix;

                // Matches any entry, so the base-scope search finds the policy entry whatever its
                // object classes.
                string anyObject = "objectClass=*";

                // get default policy
                var searchRequest = new SearchRequest(defaultPolicyDN, anyObject, SearchScope.Base, AllAttributes);

                // A null response is treated as the entry being absent; SetPasswordPolicy uses the
                // same test to choose between modify and add.
                SearchResponse searchResponse = SendSearchRequest(searchRequest, ldapConn);

                // to prevent compile warning, check for searchResponse null first
                if (searchResponse != null)
                {
                    // A base-scope search can return only the entry at the DN itself, so the first
                    // entry is the policy.
                    var pwdPolicy = searchResponse.Entries[0];
                    // The password attribute is kept as text; the numeric settings below default
                    // to 0 when their attribute is missing.
                    passwordPolicy.PasswordAttribute = GetAttributeFirstValue(pwdPolicy.Attributes[PasswordAttribute]);

                    passwordPolicy.MaxAge = GetAttributeFirstValueInt(pwdPolicy.Attributes[MaxAge], 0);
                    passwordPolicy.MinAge = GetAttributeFirstValueInt(pwdPolicy.Attributes[MinAge], 0);
                    passwordPolicy.MinLength = GetAttributeFirstValueInt(pwdPolicy.Attributes[MinLength], 0);
                    passwordPolicy.ExpireWarning = GetAttributeFirstValueInt(pwdPolicy.Attributes[ExpireWarning], 0);
                    passwordPolicy.LockoutDuration = GetAttributeFirstValueInt(pwdPolicy.Attributes[LockoutDuration], 0);
                    passwordPolicy.InHistory = GetAttributeFirstValueInt(pwdPolicy.Attributes[InHistory], 0);
                    passwordPolicy.MaxFailure = GetAttributeFirstValueInt(pwdPolicy.Attributes[MaxFailure], 0);
                    // Boolean flags default to false when absent, so an entry without pwdLockout
                    // reads as lockout off.
                    passwordPolicy.Lockout = GetAttributeFirstValueBool(pwdPolicy.Attributes[Lockout], false);
                    passwordPolicy.GraceAuthNLimit = GetAttributeFirstValueInt(pwdPolicy.Attributes[GraceAuthNLimit], 0);
                    passwordPolicy.FailureCountInterval = GetAttributeFirstValueInt(pwdPolicy.Attributes[FailureCountInterval], 0);
                    passwordPolicy.SafeModify= GetAttributeFirstValueBool(pwdPolicy.Attributes[SafeModify], false);
                }

                // Get internal policy
                var internalPolicyDn = "cn=" + InternalPolicy + "," + "ou=SecurityDirectory," + ldapConn.Suffix;
                // Reuses the connection and filter for the internal entry; this read runs whether
                // or not the default entry was found.
                searchRequest = new SearchRequest(internalPolicyDn, anyObject, SearchScope.Base, AllAttributes);
                searchResponse = SendSearchRequest(searchRequest, ldapConn);

                if (searchResponse != null)
                {
                    // Only four properties come from the internal entry; the rest were filled from
                    // the default entry or left at their defaults.
                    var pwdPolicy = searchResponse.Entries[0];
                    passwordPolicy.InternalPasswordAttribute = GetAttributeFirstValue(pwdPolicy.Attributes[InternalPasswordAttribute]);
                    passwordPolicy.InternalMaxAge = GetAttributeFirstValueInt(pwdPolicy.Attributes[InternalMaxAge], 0);
                    passwordPolicy.InternalMinLength = GetAttributeFirstValueInt(pwdPolicy.Attributes[InternalMinLength], 0);
                    passwordPolicy.InternalLockout = GetAttributeFirstValueBool(pwdPolicy.Attributes[InternalLockout], false);
                }
            }

            // Returned even when neither entry exists, in which case every property holds its
            // default.
            return passwordPolicy;
        }

        /// <summary>
        /// Sets the password policy.
        /// </summary>
        /// <param name="passwordPolicy">A types.passwordpolicy.</param>
        public void SetPasswordPolicy(CognexPasswordPolicy passwordPolicy)
        {
            // The outer try turns any failure, including failing to open the connection, into a
            // PasswordPolicyChange event with the error text before rethrowing.
            try
            {
                using (LDAPConnection ldapConn = LDAPConnectionFactory.GetRootConnection(false))
                {
                    // The inner try lets the finally block stamp the last-change time once a
                    // connection is open, even if a request in between fails.
                    try
                    {
                        string defaultPolicyDN = "cn=" + DefaultPolicy + "," + "ou=SecurityDirectory," + ldapConn.Suffix;

                        string anyObject = "objectClass=*";

                        // The existence check comes first because an LDAP modify needs an existing
                        // entry, while an add fails on one that already exists.
                        var searchRequest = new SearchRequest(defaultPolicyDN, anyObject, SearchScope.Base, AllAttributes);

                        SearchResponse searchResponse = SendSearchRequest(searchRequest, ldapConn);

                        // to prevent compile warning, check for searchResponse null first
                        if (searchResponse != null)
                        {
                            // Replace overwrites each attribute with the single new value, so
                            // every field of the passed policy is written, not only changed ones.
                            List<DirectoryAttributeModification> modifications = new List<DirectoryAttributeModification>();
                            modifications.Add(GetDirectoryAttributeModification(PasswordAttribute, passwordPolicy.PasswordAttribute, DirectoryAttributeOperation.Replace));


                            modifications.Add(GetDirectoryAttributeModification(MaxAge, (passwordPolicy.MaxAge).ToString(), DirectoryAttributeOperation.Replace));
                            modifications.Add(GetDirectoryAttributeModification(MinAge, (passwordPolicy.MinAge).ToString(), DirectoryAttributeOperation.Replace));
                            modifications.Add(GetDirectoryAttributeModification(MinLength, (passwordPolicy.MinLength).ToString(), DirectoryAttributeOperation.Replace));
                            modifications.Add(GetDirectoryAttributeModification(ExpireWarning, (passwordPolicy.ExpireWarning).ToString(), DirectoryAttributeOperation.Replace));
                            modifications.Add(GetDirectoryAttributeModification(LockoutDuration, (passwordPolicy.LockoutDuration).ToString(), DirectoryAttributeOperation.Replace));
                            modifications.Add(GetDirectoryAttributeModification(InHistory, (passwordPolicy.InHistory).ToString(), DirectoryAttributeOperation.Replace));
                            modifications.Add(GetDirectoryAttributeModification(MaxFailure, (passwordPolicy.MaxFailure).ToString(), DirectoryAttributeOperation.Replace));
                            // Booleans use BoolToLDAPBool here and in the add branch below, so
                            // both paths store the same text.
                            modifications.Add(GetDirectoryAttributeModification(Lockout, BoolToLDAPBool(passwordPolicy.Lockout), DirectoryAttributeOperation.Replace));
                            modifications.Add(GetDirectoryAttributeModification(GraceAuthNLimit, passwordPolicy.GraceAuthNLimit.ToString(), DirectoryAttributeOperation.Replace));
                            modifications.Add(GetDirectoryAttributeModification(FailureCountInterval, (passwordPolicy.FailureCountInterval).ToString(), DirectoryAttributeOperation.Replace));
                            modifications.Add(GetDirectoryAttributeModification(SafeModify, BoolToLDAPBool(passwordPolicy.SafeModify), DirectoryAttributeOperation.Replace));

                            // All twelve replacements go in one modify request, which LDAP applies
                            // to the entry as a whole.
                            var modifyRequest = new ModifyRequest(defaultPolicyDN, modifications.ToArray());

                            SendModifyRequest(modifyRequest, ldapConn);
                        }
                        else
                        {
                            // The entry is created in one add, with its object classes first
                            // alongside the policy attributes.
                            AddRequest addRequest = new AddRequest(defaultPolicyDN, new DirectoryAttribute[0]);

                            addRequest.Attributes.Add(new DirectoryAttribute(ObjectClass, DefaultPolicyObjectClasses));
                            addRequest.Attributes.Add(new DirectoryAttribute(PasswordAttribute, passwordPolicy.PasswordAttribute));
                            addRequest.Attributes.Add(new DirectoryAttribute(MaxAge, (passwordPolicy.MaxAge).ToString()));
                            addRequest.Attributes.Add(new DirectoryAttribute(MinAge, (passwordPolicy.MinAge).ToString()));
                            addRequest.Attributes.Add(new DirectoryAttribute(MinLength, (passwordPolicy.MinLength).ToString()));
                            addRequest.Attributes.Add(new DirectoryAttribute(ExpireWarning, (passwordPolicy.ExpireWarning).ToString()));
                            addRequest.Attributes.Add(new DirectoryAttribute(LockoutDuration, (passwordPolicy.LockoutDuration).ToString()));
                            addRequest.Attributes.Add(new DirectoryAttribute(InHistory, (passwordPolicy.InHistory).ToString()));
                            addRequest.Attributes.Add(new DirectoryAttribute(MaxFailure, (passwordPolicy.MaxFailure).ToString()));
                            addRequest.Attributes.Add(new DirectoryAttribute(Lockout, BoolToLDAPBool(passwordPolicy.Lockout)));
                            addRequest.Attributes.Add(new DirectoryAttribute(GraceAuthNLimit, (passwordPolicy.GraceAuthNLimit).ToString()));
                            addRequest.Attributes.Add(new DirectoryAttribute(FailureCountInterval, (passwordPolicy.FailureCountInterval).ToString()));
                            addRequest.Attributes.Add(new DirectoryAttribute(SafeModify, BoolToLDAPBool(passwordPolicy.SafeModify)));

                            // If this add or any earlier request throws, the internal policy is
                            // not written, though the finally block still updates the timestamp.
                            SendAddRequest(addRequest, ldapConn);
                        }

                        // The internal entry is handled the same way, but only its four attributes
                        // are written.
                        var internalPolicyDn = "cn=" + InternalPolicy + "," + "ou=SecurityDirectory," + ldapConn.Suffix;
                        searchRequest = new SearchRequest(internalPolicyDn, anyObject, SearchScope.Base, AllAttributes);
                        searchResponse = SendSearchRequest(searchRequest, ldapConn);

                        if (searchResponse != null)
                        {
                            List<DirectoryAttributeModification> modifications = new List<DirectoryAttributeModification>();
                            modifications.Add(GetDirectoryAttributeModification(InternalPasswordAttribute, passwordPolicy.InternalPasswordAttribute, DirectoryAttributeOperation.Replace));
                            modifications.Add(GetDirectoryAttributeModification(InternalMaxAge, (passwordPolicy.InternalMaxAge).ToString(), DirectoryAttributeOperation.Replace));
                            modifications.Add(GetDirectoryAttributeModification(InternalMinLength, (passwordPolicy.InternalMinLength).ToString(), DirectoryAttributeOperation.Replace));
                            modifications.Add(GetDirectoryAttributeModification(InternalLockout, BoolToLDAPBool(passwordPolicy.InternalLockout), DirectoryAttributeOperation.Replace));

                            var modifyRequest = new ModifyRequest(internalPolicyDn, modifications.ToArray());
                            SendModifyRequest(modifyRequest, ldapConn);
                        }
                        else
                        {
                            AddRequest addRequest = new AddRequest(internalPolicyDn, new DirectoryAttribute[0]);

                            addRequest.Attributes.Add(new DirectoryAttribute(ObjectClass, InternalPolicyObjectClasses));
                            addRequest.Attributes.Add(new DirectoryAttribute(InternalPasswordAttribute, passwordPolicy.InternalPasswordAttribute));
                            addRequest.Attributes.Add(new DirectoryAttribute(InternalMaxAge, (passwordPolicy.InternalMaxAge).ToString()));
                            addRequest.Attributes.Add(new DirectoryAttribute(InternalMinLength, (passwordPolicy.InternalMinLength).ToString()));
                            addRequest.Attributes.Add(new DirectoryAttribute(InternalLockout, BoolToLDAPBool(passwordPolicy.InternalLockout)));

                            SendAddRequest(addRequest, ldapConn);
                        }
                    }
                    finally
                    {
                        // Runs whenever a connection was opened, so a failed write still moves the
                        // time GetLastChange reports.
                        SetLastChangeForDirectory(SecurityOU);
                    }
                    // Notify clients of the change
                }

                // Raised only after the connection is disposed and both entries were written.
                DoSetPasswordPolicyDelegate(passwordPolicy, StatusOK);
            }
            catch (Exception e)
            {
                // Subscribers get the exception message as status; DoSetPasswordPolicyDelegate
                // swallows handler errors, so the original exception is the one rethrown.
                DoSetPasswordPolicyDelegate(passwordPolicy, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Sets the CA certificate.
        /// </summary>
        /// <param name="caData">A string containing the encoded CA certificate.</param>
        public void SetCA(string caData)
        {
            try
            {
                using (LDAPConnection ldapConn = LDAPConnectionFactory.GetRootConnection(false))
                {
                    try
                    {
                        // Unlike the policy entries, the Certificates entry is not searched for or
                        // created here; the modify expects it to exist.
                        string caDN = CertificateDirName + "=" + CertificateDir + "," + "ou=SecurityDirectory," + ldapConn.Suffix;

                        List<DirectoryAttributeModification> modifications = new List<DirectoryAttributeModification>();
                        // Replace leaves exactly one value, the given string, in cognexSiteCA,
                        // dropping any earlier certificate.
                        modifications.Add(GetDirectoryAttributeModification(CAData, caData, DirectoryAttributeOperation.Replace));

                        ModifyRequest modifyRequest = new ModifyRequest(caDN, modifications.ToArray());
                        SendModifyRequest(modifyRequest, ldapConn);
                    }
                    finally
                    {
                        // As in SetPasswordPolicy, the timestamp is written even when the modify
                        // fails.
                        SetLastChangeForDirectory(SecurityOU);
                    }
                    // Notify clients of the changed CA data.
                }

                // CAChange receives the same string that was written, paired with StatusOK.
                DoSetCADelegate(caData, StatusOK);
            }
            catch (Exception e)
            {
                // On failure CAChange gets the error message, then the exception propagates to the
                // caller.
                DoSetCADelegate(caData, e.Message);
                throw;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// The event which will be called when root CA is changed through SetCA.
        /// </summary>
        public event SetCADelegate CAChange;

        /// <summary>
        /// The event which will be called when the password policy are changed through SetPasswordPolicy.
        /// </summary>
        public event SetPasswordPolicyDelegate PasswordPolicyChange;

        #endregion

        #region Private Methods

        /// <summary>
        /// Raises CAChange with the certificate data and a status text; any exception from a
        /// subscriber is caught and dropped, so event handling cannot change SetCA's outcome.
        /// </summary>
        private void DoSetCADelegate(String ca, String status)
        {
            try
            {
                // With no subscribers the event field is null and nothing is raised.
                if (CAChange != null)
                {
                    CAChange(ca, status);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pattern for PasswordPolicyChange: handler exceptions are swallowed, so a failing
        /// subscriber never alters the result or exception of SetPasswordPolicy.
        /// </summary>
        private void DoSetPasswordPolicyDelegate(CognexPasswordPolicy passwordPolicy, String status)
        {
            try
            {
                if (PasswordPolicyChange != null)
                {
                    PasswordPolicyChange(passwordPolicy, status);
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
