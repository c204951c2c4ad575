namespace Administrator.Client {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ErrorResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ErrorResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Cognex.NetworkServer.Administrator.Client.Assets.Resources.ErrorResources", typeof(ErrorResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Authentication failed..
        /// </summary>
        public static string AuthenticationFailed {
            get {
                return ResourceManager.GetString("AuthenticationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A communication error has occurred..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_A_communication_error_has_occured_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_A_communication_error_has_occured_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All privileges can not be deleted..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_All_privileges_can_not_be_deleted_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_All_privileges_can_not_be_deleted_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Can not connect to the audit server..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Can_not_connect_to_the_audit_server_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Can_not_connect_to_the_audit_server_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Duplicate entity references..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Duplicate_entity_references_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Duplicate_entity_references_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Emergency user with that login name already exists..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Emergency_user_with_that_login_name_already_exists_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Emergency_user_with_that_login_name_already_exists_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Entry to delete not found..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Entry_to_delete_not_found_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Entry_to_delete_not_found_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Adding..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Error_Adding_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Error_Adding_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Getting Pages..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Error_Getting_Pages_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Error_Getting_Pages_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Getting the ID by Name..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Error_Getting_the_ID_by_Name_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Error_Getting_the_ID_by_Name_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Removing..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Error_Removing_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Error_Removing_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Updating..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Error_Updating_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Error_Updating_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insufficient number of lower case characters, the password should countain at least {0}..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Insufficient_number_of_lower_case_characters__the_password_should_countain_at_least__0__ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Insufficient_number_of_lower_case_characters__the_password_should_countain_at_least__0__", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insufficient number of non alphanumerical characters, the password should countain at least {0}..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Insufficient_number_of_non_alphanumerical_characters__the_password_should_countain_at_least__0__ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Insufficient_number_of_non_alphanumerical_characters__the_password_should_countain_at_least__0__", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insufficient number of numeric characters, the password should countain at least {0}..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Insufficient_number_of_numeric_characters__the_password_should_countain_at_least__0__ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Insufficient_number_of_numeric_characters__the_password_should_countain_at_least__0__", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insufficient number of upper case characters, the password should countain at least {0}..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Insufficient_number_of_upper_case_characters__the_password_should_countain_at_least__0__ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Insufficient_number_of_upper_case_characters__the_password_should_countain_at_least__0__", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid entity reference..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Invalid_entity_reference_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Invalid_entity_reference_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid user level reference..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Invalid_user_level_reference_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Invalid_user_level_reference_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to LDAP configuration not loaded..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_LDAP_configuration_not_loaded_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_LDAP_configuration_not_loaded_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum count of emergency users excedded..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Maximum_count_of_emergency_users_excedded_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Maximum_count_of_emergency_users_excedded_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No config assigned..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_No_config_assigned_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_No_config_assigned_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OpenLDAP server not installed..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_OpenLDAP_server_not_installed_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_OpenLDAP_server_not_installed_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password too short, it should be at least {0} characters long..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Password_too_short__it_should_be_at_least__0__characters_long_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Password_too_short__it_should_be_at_least__0__characters_long_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Privilege does not exist..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Privilege_does_not_exist_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Privilege_does_not_exist_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Releases can not be altered..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Releases_can_not_be_altered_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Releases_can_not_be_altered_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Releases can not be deleted..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Releases_can_not_be_deleted_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Releases_can_not_be_deleted_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote authentication not licensed..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Remote_authentication_not_licensed_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Remote_authentication_not_licensed_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Root device directory can not be deleted..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Root_device_directory_can_not_be_deleted_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Root_device_directory_can_not_be_deleted_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Service configuration not loaded..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Service_configuration_not_loaded_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Service_configuration_not_loaded_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Service not licensed..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Service_not_licensed_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Service_not_licensed_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The device group has no valid UID..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_The_device_group_has_no_valid_UID_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_The_device_group_has_no_valid_UID_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The device has no valid UID..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_The_device_has_no_valid_UID_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_The_device_has_no_valid_UID_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The permission has no valid UID..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_The_permission_has_no_valid_UID_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_The_permission_has_no_valid_UID_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The permission is not found..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_The_permission_is_not_found_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_The_permission_is_not_found_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The privilege has no valid UID..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_The_privilege_has_no_valid_UID_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_The_privilege_has_no_valid_UID_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The product has no valid UID..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_The_product_has_no_valid_UID_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_The_product_has_no_valid_UID_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The user does not have the needed permissions to perform this operation..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_The_user_does_not_have_the_needed_permissions_to_perform_the_operations_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_The_user_does_not_have_the_needed_permissions_to_perform_the_operations_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The user has no valid UID..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_The_user_has_no_valid_UID_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_The_user_has_no_valid_UID_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The user level has no valid UID..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_The_user_level_has_no_valid_UID_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_The_user_level_has_no_valid_UID_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Too many results..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_Too_many_results_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_Too_many_results_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User with that login name already exists..
        /// </summary>
        public static string CDSExceptionFactory_CDSExceptionFactory_User_with_that_login_name_already_exists_ {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_CDSExceptionFactory_User_with_that_login_name_already_exists_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The password can not be changed to the passwords in history..
        /// </summary>
        public static string CDSExceptionFactory_PasswordInHistory {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_PasswordInHistory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The password can not be changed because the minimum password age has been reached..
        /// </summary>
        public static string CDSExceptionFactory_PasswordTooYoung {
            get {
                return ResourceManager.GetString("CDSExceptionFactory_PasswordTooYoung", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User with that login name already exists..
        /// </summary>
        public static string CreateUserStatusDuplicateEmail {
            get {
                return ResourceManager.GetString("CreateUserStatusDuplicateEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creation of new user failed..
        /// </summary>
        public static string CreateUserStatusFailed {
            get {
                return ResourceManager.GetString("CreateUserStatusFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User name or password is not valid..
        /// </summary>
        public static string ErrorBadUserNameOrPassword {
            get {
                return ResourceManager.GetString("ErrorBadUserNameOrPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Technical details:.
        /// </summary>
        public static string ErrorWindowErrorDetails {
            get {
                return ResourceManager.GetString("ErrorWindowErrorDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error occurred while processing your request. Please re-open this window and try again..
        /// </summary>
        public static string ErrorWindowGenericError {
            get {
                return ResourceManager.GetString("ErrorWindowGenericError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        public static string ErrorWindowTitle {
            get {
                return ResourceManager.GetString("ErrorWindowTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Host name is required.
        /// </summary>
        public static string Host_Name_Required {
            get {
                return ResourceManager.GetString("Host_Name_Required", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login failed because user has no permission to login..
        /// </summary>
        public static string LoginErrorNoPermission {
            get {
                return ResourceManager.GetString("LoginErrorNoPermission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Port number is required.
        /// </summary>
        public static string Port_Number_Required {
            get {
                return ResourceManager.GetString("Port_Number_Required", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Argument &apos;{0}&apos; is less than zero..
        /// </summary>
        public static string ReqiredPasswordLengthNegative {
            get {
                return ResourceManager.GetString("ReqiredPasswordLengthNegative", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Argument &apos;{0}&apos; must be in the range from {1} to {2}. Actual value is {3}..
        /// </summary>
        public static string ReqiredPasswordLengthTooLong {
            get {
                return ResourceManager.GetString("ReqiredPasswordLengthTooLong", resourceCulture);
            }
        }
    }
}
