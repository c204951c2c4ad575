/*
 * Maps numeric server error codes to localized message strings held in the ErrorResources class.
 */
using System.Collections.Generic;

namespace Cognex.NetworkServer.Administrator.Client.Helpers
{
	/// <summary>
	/// The table is static and built once, so every caller shares the same set of codes and texts.
	/// </summary>
	public class CDSExceptionFormatterDictionary
	{
		/// <summary>
		/// Holds 42 entries with consecutive keys from 1000 to 1041, one resource string per code.
		/// </summary>
		private static Dictionary<int, string> _defaultMessageDictionary;

		/// <summary>
		/// Returns the dictionary object itself, not a copy, so any entry added or changed through
		/// it is seen by every other caller. Indexing it with a code that is not present throws
		/// KeyNotFoundException; TryGetValue returns false for such a code instead.
		/// </summary>
		public static Dictionary<int, string> Instance
		{
			get { return _defaultMessageDictionary; }
		}

		/// <summary>
		/// Runs once, before the first access to Instance. Each resource property is read at that
		/// moment and only the resulting string is stored, so a later change of the UI culture does
		/// not change the texts already in the table.
		/// </summary>
		static CDSExceptionFormatterDictionary()
		{
			// Keys must stay unique: the collection initializer calls Add for each pair, and a
			// repeated code throws ArgumentException during type initialization, which makes the
			// whole type unusable through TypeInitializationException. A new code needs a matching
			// ErrorResources property before it can be added here.
			_defaultMessageDictionary = new Dictionary<int, string>
				{
					{1000, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_The_user_does_not_have_the_needed_permissions_to_perform_the_operations_},
					{1001, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Entry_to_delete_not_found_},
					{1002, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Root_device_directory_can_not_be_deleted_},
					{1003, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_The_device_group_has_no_valid_UID_},
					{1004, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_The_device_has_no_valid_UID_},
					{1005, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Too_many_results_},
					{1006, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_No_config_assigned_},
					{1007, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_All_privileges_can_not_be_deleted_},
					{1008, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_The_privilege_has_no_valid_UID_},
					{1009, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Can_not_connect_to_the_audit_server_},
					{1010, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_The_product_has_no_valid_UID_},
					{1011, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Releases_can_not_be_deleted_},
					{1012, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Releases_can_not_be_altered_},
					{1013, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_The_user_level_has_no_valid_UID_},
					{1014, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Privilege_does_not_exist_},
					{1015, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_The_user_has_no_valid_UID_},
					{1016, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Duplicate_entity_references_},
					{1017, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_The_permission_has_no_valid_UID_},
					{1018, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_The_permission_is_not_found_},
					{1019, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Invalid_user_level_reference_},
					{1020, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Invalid_entity_reference_},
					{1021, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Service_configuration_not_loaded_},
					{1022, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_LDAP_configuration_not_loaded_},
					{1023, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Error_Adding_},
					{1024, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Error_Updating_},
					{1025, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Error_Removing_},
					{1026, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Error_Getting_Pages_},
					{1027, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Error_Getting_the_ID_by_Name_},
					{1028, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_OpenLDAP_server_not_installed_},
					{1029, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Password_too_short__it_should_be_at_least__0__characters_long_},
					{1030, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Service_not_licensed_},
					{1031, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Remote_authentication_not_licensed_},
					{1032, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_A_communication_error_has_occured_},
					{1033, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_User_with_that_login_name_already_exists_},
					{1034, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Emergency_user_with_that_login_name_already_exists_},
					{1035, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Maximum_count_of_emergency_users_excedded_},
					{1036, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Insufficient_number_of_non_alphanumerical_characters__the_password_should_countain_at_least__0__},
					{1037, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Insufficient_number_of_numeric_characters__the_password_should_countain_at_least__0__},
					{1038, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Insufficient_number_of_lower_case_characters__the_password_should_countain_at_least__0__},
					{1039, global::Administrator.Client.ErrorResources.CDSExceptionFactory_CDSExceptionFactory_Insufficient_number_of_upper_case_characters__the_password_should_countain_at_least__0__},
				    {1040, global::Administrator.Client.ErrorResources.CDSExceptionFactory_PasswordTooYoung },
                    {1041, global::Administrator.Client.ErrorResources.CDSExceptionFactory_PasswordInHistory }
				};
		}

	}
}
