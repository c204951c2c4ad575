using System;
using System.Text.RegularExpressions;

namespace Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling
{
    /// <summary>
    /// Error carrying a numeric code and string parameters that the formatter turns into readable
    /// text; -1 marks an error that carries only free text.
    /// </summary>
#if !SILVERLIGHT
    [Serializable]
#endif
    public class CDSException : Exception
    {
        private int messageCDSID;
        private string[] exceptionParams;

        /// <summary>
        /// Codes 1000 to 1042 are keys into the message dictionary used by CDSExceptionFormatter;
        /// changing a number breaks its lookup.
        /// </summary>
        public const int OPERATION_NOT_PERMITTED = 1000;
        public const int ENTRY_TO_DELETE_NOT_FOUND = 1001;
        public const int ROOT_DEVICE_DIRECTORY_CAN_NOT_BE_DELETED = 1002;
        public const int DEVICE_GROUP_HAS_NO_VALID_UID = 1003;
        public const int DEVICE_HAS_NO_VALID_UID = 1004;
        public const int TOO_MANY_RESULTS = 1005;
        public const int NO_CONFIG_ASSIGNED = 1006;
        public const int ALL_PRIVILEGES_CAN_NOT_BE_DELETED = 1007;
        public const int PRIVILEGE_HAS_NO_VALID_UID = 1008;
        public const int CAN_NOT_CONNECT_TO_AUDIT_SERVER = 1009;
        public const int PRODUCT_HAS_NO_VALID_UID = 1010;
        public const int RELEASES_CAN_NOT_BE_DELETED = 1011;
        public const int RELEASES_CAN_NOT_BE_ALTERED = 1012;
        public const int USER_LEVEL_HAS_NO_VALID_UID = 1013;
        public const int PRIVILEGE_DOES_NOT_EXIST = 1014;
        public const int USER_HAS_NO_VALID_UID = 1015;
        public const int DUPLICATE_ENTITY_REFERENCES = 1016;
        public const int PERMISSION_HAS_NO_VALID_UID = 1017;
        public const int PERMISSION_NOT_FOUND = 1018;
        public const int INVALID_USER_LEVEL_REFERENCE = 1019;
        public const int INVALID_ENTITY_REFERENCE = 1020;
        public const int SERVICE_CONFIG_NOT_LOADED = 1021;
        public const int LDAP_CONFIG_NOT_LOADED = 1022;
        public const int ERROR_ADDING = 1023;
        public const int ERROR_UPDATING = 1024;
        public const int ERROR_REMOVING = 1025;
        public const int ERROR_GETTING_PAGES = 1026;
        public const int ERROR_GETTING_ID_BY_NAME = 1027;
        public const int OPENLDAP_NOT_INSTALLED = 1028;
        public const int PASSWORD_TOO_SHORT = 1029;
        public const int SERVICE_NOT_LICENSED = 1030;
        public const int REMOTE_AUTHENTICATION_NOT_LICENSED = 1031;
        public const int GENERAL_COMMUNICATION_ERROR = 1032;
        public const int USER_WITH_THAT_NAME_EXISTS = 1033;
        public const int LOCAL_USER_WITH_THAT_NAME_EXISTS = 1034;
        public const int LOCAL_USER_MAX_COUNT_EXCEEDED = 1035;
        public const int PASSWORD_INSUFFICIENT_NONALPHANUM = 1036;
        public const int PASSWORD_INSUFFICIENT_NUMBER = 1037;
        public const int PASSWORD_INSUFFICIENT_LOWERCASE = 1038;
        public const int PASSWORD_INSUFFICIENT_UPPERCASE = 1039;
        public const int PASSWORD_TOO_YOUNG = 1040;
        public const int PASSWORD_IN_HISTORY = 1041;
        public const int PRIVILEGE_NAME_INUSE = 1042;

        /// <summary>
        /// Codes a client raises itself, mapped onto the codes above.
        /// </summary>
        public enum ExceptionCode
        {
            Server_Unavailable = GENERAL_COMMUNICATION_ERROR
        }

        public int MessageCDSID
        {
            get
            {
                return messageCDSID;
            }
        }

        public string[] ExceptionParams
        {
            get
            {
                return exceptionParams;
            }
        }

        /// <summary>
        /// Base message is a placeholder; the readable text comes from the dictionary entry for the
        /// code.
        /// </summary>
        public CDSException(int messageCDSID, params string[] exceptionParams)
            : base("Unknown Issue")
        {
            this.messageCDSID = messageCDSID;
            this.exceptionParams = exceptionParams;
        }

        /// <summary>
        /// Code from an enum whose values are codes, such as ExceptionCode or ErrorCode.
        /// </summary>
        public CDSException(Enum code, params string[] exceptionParams)
            : this(Convert.ToInt32(code), exceptionParams)
        {
        }

        /// <summary>
        /// Wraps another exception and keeps its message as the free text; code -1 means no
        /// dictionary lookup.
        /// </summary>
        public CDSException(Exception exception)
            : base(exception.Message, exception)
        {
            messageCDSID = -1;
        }

        public CDSException(string message)
            : base(message)
        {
            messageCDSID = -1;
        }

        /// <summary>
        /// Builds "code;param;param" for an HTTP status line, the form FormatMessage(String)
        /// parses. Example: code 1029 with param "8" gives "1029;8"; free text gives "-1;text".
        /// </summary>
        public string ToHTTPStatusMessage()
        {
            if (messageCDSID == -1)
            {
                return string.Format("{0};{1}", messageCDSID, Message);
            }


            // A parameter that itself holds ';' splits into extra tokens when parsed back.
            if (exceptionParams != null && exceptionParams.Length > 0)
            {
                return string.Format("{0};{1}", messageCDSID, string.Join(";", exceptionParams));

            }
            return string.Format("{0}", messageCDSID);

        }

        /// <summary>
        /// Rebuilds the exception from a message that is, or ends with, the text of
        /// ToHTTPStatusMessage, e.g. "The remote server returned an error: (500) 1029;8." gives code
        /// 1029 with parameter "8" and "-1;text" gives free text. Returns false for any other message.
        /// </summary>
        public static bool TryGetCDSExceptionFromMessage(string message, out CDSException cdsException)
        {
            cdsException = null;
            if (string.IsNullOrEmpty(message))
            {
                return false;
            }

            Match match = Regex.Match(message.Trim(), @"^(?:.*\(\d{3}\)\s*)?(-?\d+)(?:;(.*?))?\.?$", RegexOptions.Singleline);
            int code;
            if (!match.Success || !Int32.TryParse(match.Groups[1].Value, out code))
            {
                return false;
            }

            if (code < 0)
            {
                cdsException = new CDSException(match.Groups[2].Value);
            }
            else
            {
                cdsException = new CDSException(code, match.Groups[2].Success ? match.Groups[2].Value.Split(';') : new string[0]);
            }
            return true;
        }

    }
}
