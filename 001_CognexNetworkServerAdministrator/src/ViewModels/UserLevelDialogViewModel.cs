/*
 * Backs the dialog for adding or editing one user level: the name and login timeout fields read
 * from and write to EditedData and raise change notices, while a snapshot taken at construction
 * lets IsUserLevelNameChanged tell whether the name differs from the one the dialog opened with.
 * An empty CognexUID marks the level as new, which picks the add title and makes the name always
 * count as changed.
 */
using System.ComponentModel.DataAnnotations;

using Administrator.Client;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Views;
using Cognex.NetworkServer.ServiceBase.Internal;
using System;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
  [CustomValidation(typeof(UserLevelValidator), "ValidateUserLevel")]
  public class UserLevelDialogViewModel : DialogBase<UserLevel, UserLevelDialog>
  {
       private readonly UserLevel _originalUserLevel;

    public UserLevelDialogViewModel(UserLevel userLevel, Action<UserLevel> DialogOK) :
      base(userLevel, DialogOK)
    {
        // The snapshot is taken after the base constructor has set EditedData, and it serves only
        // as the reference for the name comparison.
        _originalUserLevel = EditedData.DeepCopy();
    }

    public bool IsUserLevelNameChanged()
    {
        // A level with no CognexUID is handled as new, so its name is reported as changed.
        if (string.IsNullOrEmpty(EditedData.CognexUID))
        {
            return true;
        }

        // Both names are upper-cased first, so renaming "Admin" to "ADMIN" is reported as
        // unchanged.
        return !EditedData.Name.ToUpper().Equals(_originalUserLevel.Name.ToUpper());
    }

    [Display(AutoGenerateField = false)]
    public string Title
    {
      get
      {
        if (!string.IsNullOrEmpty(EditedData.CognexUID))
        {
          return ApplicationStrings.User_Level_Edit_Title;
        }
        else
        {
          return ApplicationStrings.User_Level_Add_Title;
        }
      }
    }

    [Display(ResourceType = typeof(ApplicationStrings), Order = 0, Name = "User_Level")]
    [Required]
    [StringLength(40, ErrorMessageResourceType = typeof(ApplicationStrings), ErrorMessageResourceName = "User_Level_Field_Length_Exceeded")]
    public string UserLevelName
    {
      get
      {
        return EditedData.Name;
      }
      set
      {
        EditedData.Name = value;
        RaisePropertyChanged("UserLevelName");
      }
    }

    [Display(ResourceType = typeof(ApplicationStrings), Order = 1, Name = "Login_Timeout")]
    [Required]
    [Range(0, 1440, ErrorMessageResourceType = typeof(ApplicationStrings), ErrorMessageResourceName = "Login_Timeout_Out_Of_Range")]
    public int LoginTimeout
    {
      get
      {
        return EditedData.LoginTimeout;
      }
      set
      {
        EditedData.LoginTimeout = value;
        RaisePropertyChanged("LoginTimeout");
      }
    }
  }
}
