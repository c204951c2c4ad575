namespace Administrator.Client {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ApplicationStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public ApplicationStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Cognex.NetworkServer.Administrator.Client.Assets.Resources.ApplicationStrings", typeof(ApplicationStrings).Assembly);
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
        ///   Looks up a localized string similar to Account policy.
        /// </summary>
        public static string Account_Policy {
            get {
                return ResourceManager.GetString("Account_Policy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Account status.
        /// </summary>
        public static string Account_Status {
            get {
                return ResourceManager.GetString("Account_Status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlocked after {0} minutes.
        /// </summary>
        public static string Account_Unlock_Value {
            get {
                return ResourceManager.GetString("Account_Unlock_Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add.
        /// </summary>
        public static string Add {
            get {
                return ResourceManager.GetString("Add", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Apply.
        /// </summary>
        public static string Apply {
            get {
                return ResourceManager.GetString("Apply", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assignment.
        /// </summary>
        public static string Assignment_Page {
            get {
                return ResourceManager.GetString("Assignment_Page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attribute mapping.
        /// </summary>
        public static string Attribute_Mapping {
            get {
                return ResourceManager.GetString("Attribute_Mapping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable auditing.
        /// </summary>
        public static string Audit_Enabled {
            get {
                return ResourceManager.GetString("Audit_Enabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Audit settings.
        /// </summary>
        public static string Audit_Settings {
            get {
                return ResourceManager.GetString("Audit_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup and Restore.
        /// </summary>
        public static string Backup_Restore_Page {
            get {
                return ResourceManager.GetString("Backup_Restore_Page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Browse....
        /// </summary>
        public static string Browse {
            get {
                return ResourceManager.GetString("Browse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Certificate installer.
        /// </summary>
        public static string CDS_CertInstallerTool {
            get {
                return ResourceManager.GetString("CDS_CertInstallerTool", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The server cannot be reached..
        /// </summary>
        public static string CDS_Unreachable {
            get {
                return ResourceManager.GetString("CDS_Unreachable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Password.
        /// </summary>
        public static string Change_Password {
            get {
                return ResourceManager.GetString("Change_Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Complexity requirements:.
        /// </summary>
        public static string Complexity_Hint {
            get {
                return ResourceManager.GetString("Complexity_Hint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Confirm password.
        /// </summary>
        public static string Confirm_Password {
            get {
                return ResourceManager.GetString("Confirm_Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy.
        /// </summary>
        public static string Copy {
            get {
                return ResourceManager.GetString("Copy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create Backup.
        /// </summary>
        public static string Create_Backup {
            get {
                return ResourceManager.GetString("Create_Backup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creating backup....
        /// </summary>
        public static string Creating_Backup {
            get {
                return ResourceManager.GetString("Creating_Backup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Custom attribute mapping.
        /// </summary>
        public static string Custom_Mapping {
            get {
                return ResourceManager.GetString("Custom_Mapping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only device groups can be edited..
        /// </summary>
        public static string Device_Edit_Warning {
            get {
                return ResourceManager.GetString("Device_Edit_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device group name.
        /// </summary>
        public static string Device_Group_Name {
            get {
                return ResourceManager.GetString("Device_Group_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Device_Name {
            get {
                return ResourceManager.GetString("Device_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The name must be at most {1} characters long..
        /// </summary>
        public static string Device_Name_Field_Length_Exceeded {
            get {
                return ResourceManager.GetString("Device_Name_Field_Length_Exceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There are unsaved changes. Save them before removing a device group..
        /// </summary>
        public static string Device_NotSaved_Warning {
            get {
                return ResourceManager.GetString("Device_NotSaved_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove the selected device?.
        /// </summary>
        public static string Device_Removal_Confirmation {
            get {
                return ResourceManager.GetString("Device_Removal_Confirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove Device.
        /// </summary>
        public static string Device_Removal_Title {
            get {
                return ResourceManager.GetString("Device_Removal_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only devices and device groups can be removed..
        /// </summary>
        public static string Device_Removal_Warning {
            get {
                return ResourceManager.GetString("Device_Removal_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device Report.
        /// </summary>
        public static string Device_Report_Page {
            get {
                return ResourceManager.GetString("Device_Report_Page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A device group can only be created inside another device group..
        /// </summary>
        public static string DeviceGroup_InDeviceCreation_Warning {
            get {
                return ResourceManager.GetString("DeviceGroup_InDeviceCreation_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The device group is not empty. Remove its devices first..
        /// </summary>
        public static string DeviceGroup_NotEmpty_Warning {
            get {
                return ResourceManager.GetString("DeviceGroup_NotEmpty_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Devices.
        /// </summary>
        public static string Devices_Page {
            get {
                return ResourceManager.GetString("Devices_Page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disabled.
        /// </summary>
        public static string Disabled {
            get {
                return ResourceManager.GetString("Disabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Discard.
        /// </summary>
        public static string Discard {
            get {
                return ResourceManager.GetString("Discard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Domain.
        /// </summary>
        public static string Domain_Column {
            get {
                return ResourceManager.GetString("Domain_Column", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Domain mapping.
        /// </summary>
        public static string Domain_Mapping {
            get {
                return ResourceManager.GetString("Domain_Mapping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The domain mapping is not valid: the port must be between 1 and 65535..
        /// </summary>
        public static string DomainMappingNotValid {
            get {
                return ResourceManager.GetString("DomainMappingNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit.
        /// </summary>
        public static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit User.
        /// </summary>
        public static string Edit_User_Title {
            get {
                return ResourceManager.GetString("Edit_User_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Emergency Users.
        /// </summary>
        public static string Emergency_Users_Page {
            get {
                return ResourceManager.GetString("Emergency_Users_Page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No more than {0} emergency users can be created..
        /// </summary>
        public static string EmergencyUserMaxCountWarningMessage {
            get {
                return ResourceManager.GetString("EmergencyUserMaxCountWarningMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Emergency User Limit.
        /// </summary>
        public static string EmergencyUserMaxCountWarningTitle {
            get {
                return ResourceManager.GetString("EmergencyUserMaxCountWarningTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enabled.
        /// </summary>
        public static string Enabled {
            get {
                return ResourceManager.GetString("Enabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Locked after {0} failed attempts.
        /// </summary>
        public static string Failed_Attempts {
            get {
                return ResourceManager.GetString("Failed_Attempts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed logins before lockout.
        /// </summary>
        public static string Failed_Login_Count {
            get {
                return ResourceManager.GetString("Failed_Login_Count", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} must be between {1} and {2}..
        /// </summary>
        public static string Failed_Login_Count_Out_Of_Range {
            get {
                return ResourceManager.GetString("Failed_Login_Count_Out_Of_Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} contains invalid characters: {1}.
        /// </summary>
        public static string Field_contains_invalid_characters {
            get {
                return ResourceManager.GetString("Field_contains_invalid_characters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter.
        /// </summary>
        public static string Filter {
            get {
                return ResourceManager.GetString("Filter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to First name.
        /// </summary>
        public static string First_Name {
            get {
                return ResourceManager.GetString("First_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Granted on.
        /// </summary>
        public static string Granted_On_Column {
            get {
                return ResourceManager.GetString("Granted_On_Column", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Host name.
        /// </summary>
        public static string Host_Name_Field {
            get {
                return ResourceManager.GetString("Host_Name_Field", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Host name.
        /// </summary>
        public static string Hostname_Column {
            get {
                return ResourceManager.GetString("Hostname_Column", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import from CSV file.
        /// </summary>
        public static string Import_From_CSV {
            get {
                return ResourceManager.GetString("Import_From_CSV", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import from directory server.
        /// </summary>
        public static string Import_From_Directory {
            get {
                return ResourceManager.GetString("Import_From_Directory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import Users.
        /// </summary>
        public static string Import_Users {
            get {
                return ResourceManager.GetString("Import_Users", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last name.
        /// </summary>
        public static string Last_Name {
            get {
                return ResourceManager.GetString("Last_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load.
        /// </summary>
        public static string Load {
            get {
                return ResourceManager.GetString("Load", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lock accounts after failed logins.
        /// </summary>
        public static string Lockout_Enabled {
            get {
                return ResourceManager.GetString("Lockout_Enabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Log In.
        /// </summary>
        public static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login timeout (minutes).
        /// </summary>
        public static string Login_Timeout {
            get {
                return ResourceManager.GetString("Login_Timeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} must be between {1} and {2}..
        /// </summary>
        public static string Login_Timeout_Out_Of_Range {
            get {
                return ResourceManager.GetString("Login_Timeout_Out_Of_Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Log Out.
        /// </summary>
        public static string Logout {
            get {
                return ResourceManager.GetString("Logout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum password age (days).
        /// </summary>
        public static string Maximum_Age {
            get {
                return ResourceManager.GetString("Maximum_Age", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} must be between {1} and {2}..
        /// </summary>
        public static string Maximum_Age_Out_Of_Range {
            get {
                return ResourceManager.GetString("Maximum_Age_Out_Of_Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There are unsaved changes. Leave this page and discard them?.
        /// </summary>
        public static string Navigation_Warning {
            get {
                return ResourceManager.GetString("Navigation_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New User.
        /// </summary>
        public static string New_User_Title {
            get {
                return ResourceManager.GetString("New_User_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No.
        /// </summary>
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value must not be negative..
        /// </summary>
        public static string NoNegativeNumber_Warning {
            get {
                return ResourceManager.GetString("NoNegativeNumber_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not available.
        /// </summary>
        public static string Not_Available {
            get {
                return ResourceManager.GetString("Not_Available", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password complexity.
        /// </summary>
        public static string Password_Complexity {
            get {
                return ResourceManager.GetString("Password_Complexity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to High: at least one lower-case letter, one upper-case letter, one digit and one non-alphanumeric character..
        /// </summary>
        public static string Password_Complexity_High {
            get {
                return ResourceManager.GetString("Password_Complexity_High", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Low: only the minimum length is required..
        /// </summary>
        public static string Password_Complexity_Low {
            get {
                return ResourceManager.GetString("Password_Complexity_Low", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Medium: at least one lower-case letter, one upper-case letter and one digit..
        /// </summary>
        public static string Password_Complexity_Medium {
            get {
                return ResourceManager.GetString("Password_Complexity_Medium", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passwords expire after {0} days.
        /// </summary>
        public static string Password_Expiration_Value {
            get {
                return ResourceManager.GetString("Password_Expiration_Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password history.
        /// </summary>
        public static string Password_History {
            get {
                return ResourceManager.GetString("Password_History", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} must be between {1} and {2}..
        /// </summary>
        public static string Password_History_Out_Of_Range {
            get {
                return ResourceManager.GetString("Password_History_Out_Of_Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum password length.
        /// </summary>
        public static string Password_Minimum_Length {
            get {
                return ResourceManager.GetString("Password_Minimum_Length", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password policy.
        /// </summary>
        public static string Password_Policy {
            get {
                return ResourceManager.GetString("Password_Policy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} passwords remembered.
        /// </summary>
        public static string Passwords_Remembered {
            get {
                return ResourceManager.GetString("Passwords_Remembered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Port.
        /// </summary>
        public static string Port {
            get {
                return ResourceManager.GetString("Port", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Port.
        /// </summary>
        public static string Port_Column {
            get {
                return ResourceManager.GetString("Port_Column", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote user.
        /// </summary>
        public static string Remote_User {
            get {
                return ResourceManager.GetString("Remote_User", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove.
        /// </summary>
        public static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove the selected domain mapping?.
        /// </summary>
        public static string Remove_Domain_Mapping_Confirmation {
            get {
                return ResourceManager.GetString("Remove_Domain_Mapping_Confirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove Domain Mapping.
        /// </summary>
        public static string Remove_Domain_Mapping_Title {
            get {
                return ResourceManager.GetString("Remove_Domain_Mapping_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove the selected emergency user?.
        /// </summary>
        public static string RemoveEmergencyUserConfirmation {
            get {
                return ResourceManager.GetString("RemoveEmergencyUserConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove Emergency User.
        /// </summary>
        public static string RemoveEmergencyUserTitle {
            get {
                return ResourceManager.GetString("RemoveEmergencyUserTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove the selected users?.
        /// </summary>
        public static string RemoveUserConfirmation {
            get {
                return ResourceManager.GetString("RemoveUserConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove the selected user level?.
        /// </summary>
        public static string RemoveUserLevelConfirmation {
            get {
                return ResourceManager.GetString("RemoveUserLevelConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove User Level.
        /// </summary>
        public static string RemoveUserLevelTitle {
            get {
                return ResourceManager.GetString("RemoveUserLevelTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove Users.
        /// </summary>
        public static string RemoveUserTitle {
            get {
                return ResourceManager.GetString("RemoveUserTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restore.
        /// </summary>
        public static string Restore {
            get {
                return ResourceManager.GetString("Restore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restoring backup....
        /// </summary>
        public static string Restoring_Backup {
            get {
                return ResourceManager.GetString("Restoring_Backup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Running since.
        /// </summary>
        public static string Running_Since {
            get {
                return ResourceManager.GetString("Running_Since", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Search base.
        /// </summary>
        public static string Search_Base {
            get {
                return ResourceManager.GetString("Search_Base", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server Settings.
        /// </summary>
        public static string Server_Settings_Page {
            get {
                return ResourceManager.GetString("Server_Settings_Page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server status.
        /// </summary>
        public static string Server_Status {
            get {
                return ResourceManager.GetString("Server_Status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock after (minutes).
        /// </summary>
        public static string Unlock_Duration {
            get {
                return ResourceManager.GetString("Unlock_Duration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} must be between {1} and {2}..
        /// </summary>
        public static string Unlock_Duration_Out_Of_Range {
            get {
                return ResourceManager.GetString("Unlock_Duration_Out_Of_Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock accounts automatically.
        /// </summary>
        public static string Unlock_Enabled {
            get {
                return ResourceManager.GetString("Unlock_Enabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User level.
        /// </summary>
        public static string User_Level {
            get {
                return ResourceManager.GetString("User_Level", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add User Level.
        /// </summary>
        public static string User_Level_Add_Title {
            get {
                return ResourceManager.GetString("User_Level_Add_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit User Level.
        /// </summary>
        public static string User_Level_Edit_Title {
            get {
                return ResourceManager.GetString("User_Level_Edit_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The user level name must be at most {1} characters long..
        /// </summary>
        public static string User_Level_Field_Length_Exceeded {
            get {
                return ResourceManager.GetString("User_Level_Field_Length_Exceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User level name.
        /// </summary>
        public static string User_Level_Name {
            get {
                return ResourceManager.GetString("User_Level_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Level Report.
        /// </summary>
        public static string User_Level_Report_Page {
            get {
                return ResourceManager.GetString("User_Level_Report_Page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Levels.
        /// </summary>
        public static string User_Levels_Page {
            get {
                return ResourceManager.GetString("User_Levels_Page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User name.
        /// </summary>
        public static string User_Name {
            get {
                return ResourceManager.GetString("User_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User name.
        /// </summary>
        public static string User_Name_Column {
            get {
                return ResourceManager.GetString("User_Name_Column", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The user name must be at most {1} characters long..
        /// </summary>
        public static string User_Name_Field_Length_Exceeded {
            get {
                return ResourceManager.GetString("User_Name_Field_Length_Exceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Report.
        /// </summary>
        public static string User_Report_Page {
            get {
                return ResourceManager.GetString("User_Report_Page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Continue with the import?.
        /// </summary>
        public static string UserImport_ActionCall_Fragment {
            get {
                return ResourceManager.GetString("UserImport_ActionCall_Fragment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Line {0}: expected {1} fields but found {2}..
        /// </summary>
        public static string UserImport_CSV_Line_Problem_Fragment {
            get {
                return ResourceManager.GetString("UserImport_CSV_Line_Problem_Fragment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The CSV file is empty..
        /// </summary>
        public static string UserImport_Empty_CSV_File {
            get {
                return ResourceManager.GetString("UserImport_Empty_CSV_File", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The following users will be skipped:.
        /// </summary>
        public static string UserImport_ProblemsFound_Fragment {
            get {
                return ResourceManager.GetString("UserImport_ProblemsFound_Fragment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Correct the file and load it again..
        /// </summary>
        public static string UserImport_Syntax_Error_Footer {
            get {
                return ResourceManager.GetString("UserImport_Syntax_Error_Footer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The CSV file has errors:.
        /// </summary>
        public static string UserImport_Syntax_Error_Header {
            get {
                return ResourceManager.GetString("UserImport_Syntax_Error_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} of {1} selected users will be imported..
        /// </summary>
        public static string UserImport_UserImportStatement_Fragment {
            get {
                return ResourceManager.GetString("UserImport_UserImportStatement_Fragment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User &apos;{0}&apos; (entry {1}) already exists..
        /// </summary>
        public static string UserImport_UserInCDS_Fragment {
            get {
                return ResourceManager.GetString("UserImport_UserInCDS_Fragment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User &apos;{0}&apos; (entry {1}) is selected more than once..
        /// </summary>
        public static string UserImport_UserInImportList_Fragment {
            get {
                return ResourceManager.GetString("UserImport_UserInImportList_Fragment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Import.
        /// </summary>
        public static string UserImport_Warning {
            get {
                return ResourceManager.GetString("UserImport_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A user level with this name already exists..
        /// </summary>
        public static string UserLevel_Name_Exists_Warning {
            get {
                return ResourceManager.GetString("UserLevel_Name_Exists_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Users.
        /// </summary>
        public static string Users_Page {
            get {
                return ResourceManager.GetString("Users_Page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No users loaded. Load users from a CSV file or a directory server..
        /// </summary>
        public static string UsersImport_NoUserLoaded_Warning {
            get {
                return ResourceManager.GetString("UsersImport_NoUserLoaded_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select the users to import..
        /// </summary>
        public static string UsersImport_NoUserSelected_Warning {
            get {
                return ResourceManager.GetString("UsersImport_NoUserSelected_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The passwords do not match..
        /// </summary>
        public static string Validation_Message_Password_No_Match {
            get {
                return ResourceManager.GetString("Validation_Message_Password_No_Match", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The password cannot be empty..
        /// </summary>
        public static string Validation_Password_Cannot_Be_Empty {
            get {
                return ResourceManager.GetString("Validation_Password_Cannot_Be_Empty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The password does not meet the complexity requirements..
        /// </summary>
        public static string Validation_Password_Complexity_Error {
            get {
                return ResourceManager.GetString("Validation_Password_Complexity_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Confirm the password..
        /// </summary>
        public static string Validation_Password_Confirm_Field_Required {
            get {
                return ResourceManager.GetString("Validation_Password_Confirm_Field_Required", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A password is required..
        /// </summary>
        public static string Validation_Password_Field_Required {
            get {
                return ResourceManager.GetString("Validation_Password_Field_Required", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The password must be at most 30 characters long..
        /// </summary>
        public static string Validation_Password_Too_Long {
            get {
                return ResourceManager.GetString("Validation_Password_Too_Long", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A user with this name already exists..
        /// </summary>
        public static string Valudation_Username_Exists {
            get {
                return ResourceManager.GetString("Valudation_Username_Exists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Warning.
        /// </summary>
        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
    }
}
