/*
 * Two dialog view models expose password settings for editing, each built on DialogBase with the
 * object to edit and a callback taking that same type. Every property reads and writes straight
 * through to EditedData and raises change notification so bound fields refresh. The complexity
 * dialog works on a ControlServiceConfig and derives a read-only hint from the chosen complexity
 * level. The policy dialog works on a CognexPasswordPolicy and shows the maximum age in days
 * although the policy holds it in seconds.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;
using Administrator.Client;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.Administrator.Client.ViewModels.Validators;
using Cognex.NetworkServer.Administrator.Client.Views;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    /// <summary>
    /// The class-level attribute names a validator method that is given the whole view model, so it
    /// can check settings together rather than one property at a time.
    /// </summary>
    [CustomValidation(typeof(PasswordComplexityValidator), "ValidatePasswordComplexitySettings")]
    public class PasswordComplexityDialogViewModel
        : DialogBase<ControlServiceConfig, PasswordComplexityDialog>
    {
        public PasswordComplexityDialogViewModel(ControlServiceConfig config, Action<ControlServiceConfig> OKCallback) : 
            base(config,OKCallback)
        {
        }

        [Display(Name = "Password_Complexity", ResourceType = typeof(ApplicationStrings),Order=2)]
        [Required]
        public PasswordComplexityLevel PasswordComplexity
        {
            get => EditedData.PasswordRequiredComplexity;
            set
            {
                EditedData.PasswordRequiredComplexity = value;
                RaisePropertyChanged("PasswordComplexity");
                // PasswordComplexityHint is computed from the same level, so it needs its own
                // notification here; without it the bound hint text would keep describing the old
                // level.
                RaisePropertyChanged("PasswordComplexityHint");
            }
        }

        [Display(Name = "Password_Minimum_Length", ResourceType = typeof(ApplicationStrings),Order=1)]
        [Required]
        public int PasswordRequiredLength
        {
            get => EditedData.PasswordRequiredLength;
            set
            {
                EditedData.PasswordRequiredLength = value;
                RaisePropertyChanged("PasswordRequiredLength");
            }
        }

        /// <summary>
        /// The meaning of the password complexity level. Read-Only
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string PasswordComplexityHint
        {
            get
            {
                // Each of the three known levels maps to its resource text; any other value yields
                // an empty hint.
                switch (EditedData.PasswordRequiredComplexity)
                {
                    case PasswordComplexityLevel.Low:
                        return ApplicationStrings.Password_Complexity_Low;
                    case PasswordComplexityLevel.Medium:
                        return ApplicationStrings.Password_Complexity_Medium;
                    case PasswordComplexityLevel.High:
                        return ApplicationStrings.Password_Complexity_High;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// The Password Complexity Indicator text. Read-Only
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string ComplexityHintLabel
        {
            get
            {
                return ApplicationStrings.Complexity_Hint;
            }
        }
    }

    public class PasswordPolicyDialogViewModel
        : DialogBase<CognexPasswordPolicy, PasswordPolicyDialog>
    {
        public PasswordPolicyDialogViewModel(CognexPasswordPolicy policy, Action<CognexPasswordPolicy> OKCallback) : 
            base(policy, OKCallback)
        {
        }

        [Display(Name = "Maximum_Age", ResourceType = typeof(ApplicationStrings),Order=1)]
        [Required]
        [Range(0, 365,ErrorMessageResourceName="Maximum_Age_Out_Of_Range",ErrorMessageResourceType=typeof(ApplicationStrings))]
        public int PasswordMaxAge
        {
            // MaxAge holds seconds, and integer division by 86400 truncates partial days, so 90000
            // seconds shows as 1 day.
            get => EditedData.MaxAge / 60 / 60 / 24;
            set
            {
                // Days become seconds again, so 30 days is stored as 2592000; the range limit of
                // 365 days gives at most 31536000 seconds.
                EditedData.MaxAge = value * 60 * 60 * 24;
                RaisePropertyChanged("PasswordMaxAge");
            }
        }

        [Display(Name = "Password_History", ResourceType = typeof(ApplicationStrings),Order=2)]
        [Required]
        [Range(0, 10,ErrorMessageResourceName="Password_History_Out_Of_Range",ErrorMessageResourceType=typeof(ApplicationStrings))]
        public int PasswordHistory
        {
            get => EditedData.InHistory;
            set
            {
                EditedData.InHistory = value;
                RaisePropertyChanged("PasswordHistory");
            }
        }
    }
}
