/*
 * Wraps a User as a selectable row of the import list, with a change-notifying Selected flag and a
 * Valid check on the user's fields.
 */
namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    using GalaSoft.MvvmLight;
    using Cognex.NetworkServer.ServiceBase.Internal;

    public class UserImportItem : ObservableObject
    {
        bool _selected;

        public UserImportItem(User user, bool selected = false)
        {
            Selected = selected;
            User = user;
        }

        /// <summary>
        /// Gets or sets a value indicating whether an item is currenty selected.
        /// </summary>
        public bool Selected
        {
            get
            {
                return _selected;
            }

            set
            {
                // Notifies only on an actual change, so setting the same value raises nothing.
                if (_selected != value)
                {
                    _selected = value;
                    RaisePropertyChanged("Selected");
                }
            }
        }

        public User User { get; set; }

        public bool Valid
        {
            get
            {
                // Requires a non-null User; a login plus either a password or a remote auth user
                // counts as valid.
                return !string.IsNullOrEmpty(User.Login)
                    && (!string.IsNullOrEmpty(User.Password) || !string.IsNullOrEmpty(User.RemoteAuthUser));
            }
        }
    }
}
