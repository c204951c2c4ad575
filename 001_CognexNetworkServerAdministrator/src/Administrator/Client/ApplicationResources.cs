using System.ComponentModel;

namespace Administrator.Client
{
    /// <summary>
    /// The "ApplicationResources" entry of App.xaml. Views bind to Strings.SomeKey with this
    /// object as Source; RefreshStrings makes them read their texts again after a language switch.
    /// </summary>
    public class ApplicationResources : INotifyPropertyChanged
    {
        private ApplicationStrings _strings = new ApplicationStrings();

        public event PropertyChangedEventHandler PropertyChanged;

        public ApplicationStrings Strings
        {
            get { return _strings; }
        }

        /// <summary>
        /// A new instance, so every binding on Strings sees a change and reads its key again in the
        /// current UI culture.
        /// </summary>
        public void RefreshStrings()
        {
            _strings = new ApplicationStrings();
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Strings"));
            }
        }
    }
}
