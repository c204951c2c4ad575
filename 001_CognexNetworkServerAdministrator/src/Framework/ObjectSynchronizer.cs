/*
 * Keeps a local copy of a server object in step through Begin/End asynchronous call pairs passed
 * to the constructor. Get starts the read, and its callback stores the result as Value on the UI
 * thread and marks it as the rollback point. Set sends Value; on success it saves that state, and
 * on a CDSException it shows the error and rolls back to the last saved state. IsBusy is set to
 * true when either call starts.
 */
using System;
using Cognex.NetworkServer.Administrator.Client.Framework.DataLayer;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
using GalaSoft.MvvmLight.Threading;
using Administrator.Client;

namespace Cognex.NetworkServer.Administrator.Client.Framework
{
    public class ObjectSynchronizer<T> : RollBackableObservableObject<T>, IBusy where T : class, new()
    {
        private readonly Func<AsyncCallback ,object, IAsyncResult> _getBegin;
        private readonly Func<IAsyncResult, T> _getEnd;

        private readonly Func<T, AsyncCallback ,object, IAsyncResult> _setBegin;
        private readonly Action<IAsyncResult> _setEnd;

        public ObjectSynchronizer(
            Func<AsyncCallback, object, IAsyncResult> getBegin,
            Func<IAsyncResult, T> getEnd,
            Func<T, AsyncCallback, object, IAsyncResult> setBegin = null,
            Action<IAsyncResult> setEnd = null
            )
        {
            _getBegin = getBegin;
            _getEnd = getEnd;

            _setBegin = setBegin;
            _setEnd = setEnd;
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set 
            { 
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }


        public void Get()
        {
            IsBusy = true;
            _getBegin(GetCallback, null);
        }

        private void GetCallback(IAsyncResult result)
		{
			// invokation in fail safe environment and not on UI thread
			var current = FailSafe.Query<T>(_getEnd, result, this);

			// A null result leaves both Value and the saved state unchanged.
			if(current!=null)
			{
			   DispatcherHelper.RunAsync(() =>
					{
						Value = current;
						SaveState();
					});
			}
        }

        public void Set()
        {
            IsBusy = true;
            // Needs the setBegin delegate from the constructor, which defaults to null there.
            _setBegin(Value, SetCallback, null);
        }

        private void SetCallback(IAsyncResult result)
        {
            try
            {
                FailSafe.Query(_setEnd, result, this);
				DispatcherHelper.RunAsync(SaveState);
            }
            catch (CDSException ex)
            {
				// The error dialog and the rollback run on the UI thread, because RollBack raises
				// Changed through the Value setter.
				DispatcherHelper.RunAsync(()=>
					{
						App.ShowError(ex);
						RollBack();
					});
            }
        }
    }
}
