/*
 * Represents one choice in a user-level assignment list: either a real UserLevel identified by its
 * CognexUID, or a "None" entry with an empty Id that starts selected.
 */
using Cognex.NetworkServer.ServiceBase.Internal;
using GalaSoft.MvvmLight;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    public class UserLevelAssignmentTarget : ObservableObject
    {
        private bool _selected;

        /// <summary>
        ///  Create special 'none' userLevel
        /// </summary>
        public UserLevelAssignmentTarget()
        {
            Name = "None";
            Id = "";
            Selected = true;
        }

        public UserLevelAssignmentTarget(UserLevel userLevel)
        {
            this.Name = userLevel.Name;
            this.Id = userLevel.CognexUID;
            this.Selected = false;
        }

        public string Name { get; set; }
        public string Id { get; set; }
        public bool Selected
        {
            get { return _selected; }
            // Unlike UserImportItem.Selected, this raises PropertyChanged on every set, even when
            // the value is unchanged.
            set
            {
                _selected = value;
                RaisePropertyChanged("Selected");
            }
        }
    }
}
