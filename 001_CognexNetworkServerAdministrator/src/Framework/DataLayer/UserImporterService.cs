/*
 * Fills ADUsers with users to import, either from the server page by page or from a
 * semicolon-separated CSV file. The server path is asynchronous. Load asks for the page count. Its
 * callback replaces the list and requests page 0. Each page callback appends that page's users and
 * requests the next page, until the last page clears IsBusy. Every callback is marshalled to the
 * UI thread, so ADUsers changes there, and _pageCount is shared between the callbacks. The CSV
 * path runs synchronously and reports problems through ImportResult and ErrorCount.
 */
namespace Cognex.NetworkServer.Administrator.Client.Framework.DataLayer
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Text;
    using global::Administrator.Client;
    using Cognex.NetworkServer.Administrator.Client.Helpers;
    using Cognex.NetworkServer.Administrator.Client.Service;
    using Cognex.NetworkServer.Administrator.Client.ViewModels;
    using Cognex.NetworkServer.ServiceBase.Internal;
    using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Threading;

    public class UserImporterService : ObservableObject, IBusy
    {
        private int _pageCount;
        /// <summary>
        /// A valid record has exactly four fields, read in order as given name, surname, login and
        /// password.
        /// </summary>
        private const int EXEPCTED_CSV_FIELDS = 4; 
        private string _importResult;
        private ObservableCollection<UserImportItem> _users = new ObservableCollection<UserImportItem>();
        private bool _isBusy;
        private int _errorCount;

        public ObservableCollection<UserImportItem> ADUsers
        {
            get { return _users; }
            set { _users = value; RaisePropertyChanged("ADUsers"); }
        }

        /// <summary>
        /// Has no setter and raises no change notification; it stays null until LoadDataFromCSV
        /// runs, which leaves it empty when no line had a problem.
        /// </summary>
        public string ImportResult
        {
            get { return _importResult; }
        }

        public int ErrorCount
        {
            get { return _errorCount; }
        }

        /// <summary>
        /// Must be set before LoadDataFromCSV; when it is null, that method returns without
        /// touching the list or the results.
        /// </summary>
        public FileInfo CsvFile { get; set; }
        
        public void Load(UserImportConnectionConfig config)
        {
            IUserImporter proxy = ConnectionManager.Default.UserImporter;

            // The proxy is passed as the async state so the callback can get it back from
            // AsyncState and call the matching End_ method.
            proxy.Begin_GetUsersPageCount(config, result => DispatcherHelper.RunAsync(() => this.GetUsersPageCountCallBack(result, config)), proxy);
            this.IsBusy = true;
        }

        private void GetUsersPageCountCallBack(IAsyncResult result, UserImportConnectionConfig config)
        {
            IUserImporter proxy = result.AsyncState as IUserImporter;

            if (proxy != null)
            {
                try
                {
                    this._pageCount = proxy.End_GetUsersPageCount(result);

                    // A count of zero leaves the new list empty and ends the busy state here,
                    // since no page is requested.
                    ADUsers = new ObservableCollection<UserImportItem>();
                    if (_pageCount > 0)
                    {
                        // Pages are requested one at a time, starting at 0; each page's callback
                        // requests the next.
                        LoadPages(0, config);
                    }
                    else
                    {
                        IsBusy = false;
                    }
                }
                catch (Exception e)
                {
                    IsBusy = false;
                    // The original exception is wrapped, formatted into a message and thrown again
                    // as a new CDSException on the dispatcher thread, after busy is cleared.
                    throw new CDSException(CDSExceptionFormatter.FormatMessage(new CDSException(e), null));
                }
            }
        }

        /// <summary>
        /// Requests page i; the result is handled on the UI thread by LoadPagesCallBackDelegate,
        /// which carries i and config forward to chain the next request.
        /// </summary>
        private void LoadPages(int i, UserImportConnectionConfig config)
        {
            var proxy = Service.ConnectionManager.Default.UserImporter;
            if (proxy != null)
                proxy.Begin_GetUsersPage(config, i, result => DispatcherHelper.RunAsync(()=> this.LoadPagesCallBackDelegate(result, i, config)), proxy);
        }

        private void LoadPagesCallBackDelegate(IAsyncResult result, int i, UserImportConnectionConfig config)
        {
            IUserImporter proxy = result.AsyncState as IUserImporter;

            if (proxy != null)
            {
                try
                {
                    var users = proxy.End_GetUsersPage(result);

                    foreach (User user in users)
                    {
                        ADUsers.Add(new UserImportItem(user, false));
                    }
                    // With _pageCount 3, pages 0, 1 and 2 are fetched in turn; after page 2, the
                    // check 2 < 2 fails and busy ends.
                    if (i < this._pageCount - 1)
                    {
                        LoadPages(i + 1, config);
                    }
                    else
                    {
                        IsBusy = false;
                    }
                }
                catch (Exception e)
                {
                    // Busy is cleared before the exception leaves the method, so a failed page
                    // does not leave the view stuck in the busy state.
                    IsBusy = false;
                    throw e;
                }
            }
        }
  
        public void LoadDataFromCSV()
        {
            if (CsvFile == null)
            {
                return;
            }
            // A new collection replaces any earlier result, and the setter notifies bindings of
            // the change.
            ADUsers = new ObservableCollection<UserImportItem>();

            Stream stream = CsvFile.OpenRead();
            int lineNumber = 0;
            _importResult = string.Empty;
            _errorCount = 0;
            StringBuilder sb = new StringBuilder();

            using (StreamReader streamReader = new StreamReader(stream))
            {
                while (!streamReader.EndOfStream)
                {
                    lineNumber++;
                    // Each line read is split by CSVHelper on ';', and every field array it yields
                    // is checked as one record.
                    foreach (string[] splittedLine in new CSVHelper(streamReader.ReadLine(), ';'))
                    {
                        if (splittedLine.Length != EXEPCTED_CSV_FIELDS)
                        {
                            sb.AppendLine(string.Format(global::Administrator.Client.ApplicationStrings.UserImport_CSV_Line_Problem_Fragment, lineNumber, EXEPCTED_CSV_FIELDS, splittedLine.Length));
                            _errorCount++;
                        }
                        else
                        {
                            User u = new User();
                            u.GivenName = splittedLine[0];
                            u.Surname = splittedLine[1];
                            u.Login = splittedLine[2];
                            u.Password = splittedLine[3];
                            // The file's name, such as users.csv, is stored as the user's remote
                            // authentication domain.
                            u.RemoteAuthDomain = CsvFile.Name;

                            ADUsers.Add(new UserImportItem(u, false));
                        }
                    }
                }
            }

            stream.Close();
            // No line read means the file was empty; this is reported as one error with the
            // empty-file message.
            if (lineNumber == 0)
            {
                _errorCount = 1;
                _importResult = global::Administrator.Client.ApplicationStrings.UserImport_Empty_CSV_File;
            }
            else if (_errorCount != 0)
            {
                _importResult = sb.ToString();
            }
        }

        /// <summary>
        /// The setter raises a change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsBusy 
        { 
            get
            {
                return this._isBusy;
            }
            set
            {
                this._isBusy = value;
                RaisePropertyChanged("IsBusy"); 
            }
        }
    }
}
