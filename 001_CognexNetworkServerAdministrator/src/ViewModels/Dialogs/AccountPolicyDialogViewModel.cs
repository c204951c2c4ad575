/*
 * Adapts a CognexPasswordPolicy for the account policy dialog. It turns the raw MaxFailure and
 * LockoutDuration values into two on/off switches and two numeric fields. The switches are derived
 * from the numbers rather than stored. Toggling a switch therefore writes defaults into the
 * numbers and raises change notifications for every dependent property, so bound controls refresh
 * together.
 */
using System.ComponentModel.DataAnnotations;
using Administrator.Client;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Views.Dialogs;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels.Dialogs
{
    public class AccountPolicyDialogViewModel : DialogBase<CognexPasswordPolicy, AccountPolicyDialog>
    {
        public AccountPolicyDialogViewModel(CognexPasswordPolicy policy, System.Action<CognexPasswordPolicy> OKCallback) : base(policy, OKCallback) { }

        /// <summary>
        /// Lockout is on exactly when MaxFailure is above zero. Setting it to the value it already
        /// has changes nothing and raises no notifications.
        /// </summary>
        [Display(Name="Lockout_Enabled", ResourceType = typeof(ApplicationStrings), Order = 3)]
        [Required]

        public bool Lockout
        {
            get
            {
                return EditedData.MaxFailure > 0;
            }

            set
            {
                // Turning lockout off zeroes both numbers. Because AutomaticUnlock reads
                // LockoutDuration, it also becomes false, so it is notified here.
                if (Lockout && !value)
                {
                    FailedLoginCount = 0;
                    LockoutDuration = 0;
                    
                    RaisePropertyChanged("FailedLoginCount");
                    RaisePropertyChanged("LockoutDuration");
                    RaisePropertyChanged("AutomaticUnlock");

                    RaisePropertyChanged("Lockout");
                }
                else if (!Lockout && value)
                {
                    // Turning lockout on starts at three failed attempts and leaves the unlock
                    // duration as it was.
                    FailedLoginCount = 3;

                    RaisePropertyChanged("FailedLoginCount");
                    RaisePropertyChanged("Lockout");
                }
            }
        }

        /// <summary>
        /// The setter writes straight through; the 0 to 10 limit comes only from the Range
        /// attribute during validation.
        /// </summary>
        [Display(Name="Failed_Login_Count", ResourceType = typeof(ApplicationStrings), Order = 4)]
        [Required]
        [Range(0,10, ErrorMessageResourceName="Failed_Login_Count_Out_Of_Range", ErrorMessageResourceType = typeof(ApplicationStrings))]
        public int FailedLoginCount
        {
            get
            {
                return EditedData.MaxFailure;
            }

            set
            {
                EditedData.MaxFailure = value;
                RaisePropertyChanged("FailedLoginCount");
            }
        }

        [Display(Name="Unlock_Enabled", ResourceType = typeof(ApplicationStrings), Order = 5)]
        [Required]
        public bool AutomaticUnlock
        {
            get
            {
                return EditedData.LockoutDuration > 0;
            }

            set
            {
                if (AutomaticUnlock && !value)
                {
                    LockoutDuration = 0;

                    RaisePropertyChanged("LockoutDuration");
                    RaisePropertyChanged("AutomaticUnlock");

                }
                else if (!AutomaticUnlock && value)
                {
                    // This goes through the LockoutDuration setter, so EditedData receives 600 ×
                    // 60 = 36000.
                    LockoutDuration = 600;

                    RaisePropertyChanged("LockoutDuration");
                    RaisePropertyChanged("AutomaticUnlock");


                }
            }
        }

        /// <summary>
        /// The 0 to 1440 range applies to the displayed value, which is up to 86400 once scaled
        /// into EditedData.
        /// </summary>
        [Display(Name="Unlock_Duration", ResourceType = typeof(ApplicationStrings), Order = 6)]
        [Required]
        [Range(0, 1440, ErrorMessageResourceName = "Unlock_Duration_Out_Of_Range", ErrorMessageResourceType = typeof(ApplicationStrings))]
        public int LockoutDuration
        {
            get
            {
                // EditedData holds this value multiplied by 60. Integer division truncates, so a
                // stored 90 reads back as 1, and writing that back stores 60.
                return EditedData.LockoutDuration/60;
            }

            set
            {
                EditedData.LockoutDuration = (value * 60);
                RaisePropertyChanged("LockoutDuration");
            }
        }
    }
}
