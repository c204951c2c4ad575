/*
 * Keeps a local ObservableCollection<T> and its filtered view in step with a remote list. The
 * remote list is reached through Begin/End method pairs, which are wrapped as observables with
 * Observable.FromAsyncPattern. Load fetches the data either all at once or page by page, the
 * latter only when a page-count operation is supplied. When a last-change operation exists, Load
 * also starts polling every ten seconds, and a newer change value triggers a reload. Remove,
 * AddUpdate and Edit call the server and, once it completes, patch Collection locally by
 * CognexUID. Results are observed on the dispatcher, and HandleErrors clears IsBusy before mapping
 * or rethrowing failures.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.ServiceModel;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;

namespace Cognex.NetworkServer.Administrator.Client.Service
{

    public class ListSynchronizer<T> : ObservableObject, IBusy 
        where T: class, IHasCognexUID 
    {
        /// <summary>
        /// Each field holds the latest call of its kind. Starting a new call disposes the previous
        /// subscription, so that earlier call's callbacks no longer run.
        /// </summary>
        private IDisposable loadSubscription;
        private IDisposable loadPageSubscription;
        private IDisposable getPageCountSubscription;
        private IDisposable removeSubscription;
        private IDisposable addSubscription;
        private IDisposable editSubscription;
        private IDisposable getIDSubscription;
        private IDisposable getLastChangeSubscription;
        private const int _pollingInterval = 10;

        private readonly Func<IObservable<List<T>>> LoadOperation;
        private readonly Func<int, IObservable<List<T>>> LoadPageOperation;
        private readonly Func<IObservable<int>> GetPageCountOperation;
        private readonly Func<T, IObservable<Unit>> RemoveOperation;
        private readonly Func<List<T>, IObservable<Unit>> AddUpdateOperation;
        private readonly Func<string, IObservable<T>> GetIDOperation;
        private readonly Func<IObservable<long>> GetLastChangeOperation;

        private int _pageCount;
        /// <summary>
        /// Compared with the server's last-change value: RefreshIfNeeded reloads only when the
        /// server's value is larger. It starts at 0, and local remove, add and edit completions
        /// each add one to it.
        /// </summary>
        private long _lastRefresh;
#pragma warning disable 649
        /// <summary>
        /// Observable.Interval is cold, so each subscription to this shared static gets its own
        /// timer.
        /// </summary>
        private static readonly IObservable<long> _pollingTimer = Observable.Interval(TimeSpan.FromSeconds(_pollingInterval)); 
#pragma warning restore 649

        private bool _isBusy;
        public  bool IsBusy 
        {
            get { return _isBusy; }
             set 
             { 
                 // The field changes later on the dispatcher, so reading IsBusy right after
                 // setting it can still return the old value.
                 DispatcherHelper.RunAsync(()=>
                                                  {
                                                      _isBusy = value; 
                                                      RaisePropertyChanged("IsBusy");
                                                  });
             }
        }

        public  ObservableCollection<T> Collection { get; private set; }

        public  FilteredObservableCollection<T> FilteredCollection { get; private set; }
        private readonly object _lockobject = new object();

        /// <summary>
        /// The load, remove, add/update and get-by-ID pairs are required. Each optional operation
        /// is created only when both its Begin and End are given, and comparator is handed to the
        /// filtered view.
        /// </summary>
        public ListSynchronizer(
            Func<AsyncCallback, object, IAsyncResult> loadBegin,
            Func<IAsyncResult, List<T>> loadEnd,
            Func<string, AsyncCallback, object, IAsyncResult> removeBegin,
            Action<IAsyncResult> removeEnd,
            Func<List<T>, AsyncCallback, object, IAsyncResult> addUpdateBegin,
            Action<IAsyncResult> addUpdateEnd,
            Func<string, AsyncCallback, object, IAsyncResult> getIDBegin,
            Func<IAsyncResult, T> getIDEnd,
            Func<AsyncCallback, object, IAsyncResult> getPageCountBegin = null,
            Func<IAsyncResult, int> getPageCountEnd = null,
            Func<int, AsyncCallback, object, IAsyncResult> loadPageBegin = null,
            Func<IAsyncResult, List<T>> loadPageEnd = null,
            Func<AsyncCallback, object, IAsyncResult> getLastChangeBegin = null,
            Func<IAsyncResult, long> getLastChangeEnd = null,
            Func<T, string, bool> comparator = null)
        {
            Collection = new ObservableCollection<T>();
            FilteredCollection = new FilteredObservableCollection<T>(Collection,comparator);

            LoadOperation = Observable.FromAsyncPattern(loadBegin, loadEnd);
            // removeBegin takes a CognexUID string, so this wrapper lets RemoveOperation take the
            // item itself.
            RemoveOperation =
                Observable.FromAsyncPattern<T>(
                    (item, ac, r) => removeBegin.Invoke(item.CognexUID, ac, r), removeEnd);
            AddUpdateOperation = Observable.FromAsyncPattern(addUpdateBegin, addUpdateEnd);
            GetIDOperation = Observable.FromAsyncPattern<string, T>(getIDBegin, getIDEnd);

            if (loadPageBegin != null && loadPageEnd != null)
            {
                LoadPageOperation = Observable.FromAsyncPattern(loadPageBegin, loadPageEnd);
            }

            if (getPageCountBegin != null && getPageCountEnd != null)
            {
                GetPageCountOperation = Observable.FromAsyncPattern(getPageCountBegin, getPageCountEnd);
            }

            if (getLastChangeBegin != null && getLastChangeEnd != null)
            {
                GetLastChangeOperation = Observable.FromAsyncPattern(getLastChangeBegin, getLastChangeEnd);
            }
        }

        private void PollServer()
        {
            // Disposing the previous subscription first keeps one polling chain at a time.
            if (getLastChangeSubscription != null)
            {
                getLastChangeSubscription.Dispose();
            }

            // The error handler is empty, so a failed poll ends this sequence. Polling then stays
            // stopped until PollServer runs again.
            getLastChangeSubscription =
                _pollingTimer.SelectMany(t => GetLastChangeOperation(), (t, result) => result).ObserveOnDispatcher()
                    .Subscribe(RefreshIfNeeded, d => { }, () => { });
        }

        private void RefreshIfNeeded(long lastchange)
        {
            // Example: with _lastRefresh at 5, a server value of 5 does nothing, while 7 reloads
            // and then stores 7.
            if (lastchange <= _lastRefresh)
            {
                return;
            }

            if (GetPageCountOperation != null)
            {
                GetPageCountAndLoadPages();
            }
            else
            {
                Clear();
                LoadAll();
            }

            _lastRefresh = lastchange;
            // In the non-paged branch, Clear has just disposed the polling subscription, so
            // polling is started again here, and its ten-second timer restarts.
            PollServer();
        }

        /// <summary>
        /// Without paging, Clear also resets Filter to an empty string and stops polling, and
        /// polling resumes below. The paged path touches neither the filter nor polling.
        /// </summary>
        public void Load()
        {
            if (GetPageCountOperation != null)
            {
                GetPageCountAndLoadPages();
            }
            else
            {
                Clear();
                LoadAll();
            }

            if (GetLastChangeOperation != null)
            {
                PollServer();
            }
        }

        /// <summary>
        /// Items are only appended here, so callers clear Collection first.
        /// </summary>
        private void LoadAll()
        {
            IsBusy = true;

            if (loadSubscription != null) loadSubscription.Dispose();

            loadSubscription = LoadOperation()
                .ObserveOnDispatcher()
                .Subscribe(items =>
                           {
                               foreach (var item in items)
                               {
                                   Collection.Add(item);
                               }
                           }, HandleErrors, () =>
                                                {
                                                    IsBusy = false;
                                                    loadSubscription.Dispose();
                                                });
        }

        private void GetPageCountAndLoadPages()
        {
            IsBusy = true;

            if (getPageCountSubscription != null) getPageCountSubscription.Dispose();

            // The count arrives in OnNext and paging starts on completion, so _pageCount is set
            // before LoadPages(0) runs.
            getPageCountSubscription = GetPageCountOperation()
                .ObserveOnDispatcher()
                .Subscribe(pages =>
                               {
                                   _pageCount = pages;
                               }, HandleErrors,
                           () =>
                               {
                                   // The list is cleared for any count. With zero pages it stays
                                   // empty and the busy state ends here.
                                   Collection.Clear();
                                   if (_pageCount > 0)
                                   {
                                       LoadPages(0);
                                   }
                                   else
                                   {
                                       IsBusy = false;
                                   }
                               });
        }

        /// <summary>
        /// Pages load one after another: LoadPageSuccessfull asks for the next page from inside
        /// OnNext, and that call disposes the current page's subscription. Example: with _pageCount
        /// 3, pages 0, 1 and 2 are loaded in order, and only page 2's completion reaches the busy
        /// check.
        /// </summary>
        private void LoadPages(int i)
        {
            if (loadPageSubscription != null) loadPageSubscription.Dispose();

            loadPageSubscription = LoadPageOperation(i)
                .ObserveOnDispatcher()
                .Subscribe(items => LoadPageSuccessfull(items, i), HandleErrors, () =>
                                                                                 {
                                                                                     if (i == _pageCount - 1)
                                                                                     {
                                                                                         IsBusy = false;
                                                                                     }
                                                                                 });
        }

        private void LoadPageSuccessfull(IEnumerable<T> items, int i)
        {
            lock (_lockobject)
            {
                foreach (var item in items)
                {
                    Collection.Add(item);
                }

                // The next page is requested only after this page's items have been added, which
                // keeps the pages in server order.
                if (i < _pageCount - 1)
                {
                    LoadPages(i + 1);
                }
            }
        }

        /// <summary>
        /// A ProtocolException becomes a CDSException with the general communication code. A
        /// CommunicationException whose message is exactly "Access is denied." is ignored.
        /// </summary>
        private void HandleErrors(Exception ex)
        {
            IsBusy = false;

            if (ex is ProtocolException)
            {
                throw new CDSException(CDSException.GENERAL_COMMUNICATION_ERROR);
            }

            if (ex is CommunicationException && string.Equals(ex.Message, "Access is denied."))
            {
                return;
            }

            // Every other exception is rethrown with throw(ex), which resets its stack trace.
            throw(ex);
        }

        public void Remove(T item)
        {

            IsBusy = true;

            // A second call made before the first completes drops the first item's local removal,
            // because its completion callback is disposed.
            if (removeSubscription != null) removeSubscription.Dispose();

            removeSubscription = RemoveOperation(item)
                .ObserveOnDispatcher()
                .Subscribe(d => { }, HandleErrors, () => RemoveSuccessfull(item));
        }

        public void Remove(List<T> items)
        {
            IsBusy = true;
            // Each call keeps its own subscriptions and count, so a call made while an earlier
            // one's removals are still in flight leaves their indices and count alone.
            var disposeList = new List<IDisposable>();
            var nrOfItemsRemoved = 0;

            var nrItemsToRemove = items.Count;
            // One request per item, all in flight together. currentIndex is taken before adding,
            // so each completion disposes its own subscription. Busy ends when the completions
            // match the number of items asked for.
            items.ToObservable().ForEach(item =>
                                       {
                                           int currentIndex = disposeList.Count();
                                           disposeList.Add(
                                               RemoveOperation(item)
                                                .ObserveOnDispatcher()
                                                .Subscribe(d => { },
                                                           HandleErrors,
                                                           () => RemoveSuccessfullAndDispose(item, disposeList[currentIndex], ++nrOfItemsRemoved == nrItemsToRemove)));
                                       });
        }

        /// <summary>
        /// The subscription is disposed after the local removal, so each completed request releases
        /// only its own subscription.
        /// </summary>
        private void RemoveSuccessfullAndDispose(T item, IDisposable subscription, bool isLast)
        {
            RemoveFromCollection(item);
            subscription.Dispose();
            if (isLast)
            {
                IsBusy = false;
            }
            
        }

        /// <summary>
        /// When no entry has the UID, nothing is removed, but _lastRefresh is still incremented.
        /// </summary>
        private void RemoveFromCollection(T item)
        {
            var itemToRemove = Collection.FirstOrDefault(x => x.CognexUID.Equals(item.CognexUID));
            if (itemToRemove != null)
            {
                Collection.Remove(itemToRemove);
            }
            _lastRefresh++;
        }

        private void RemoveSuccessfull(T item)
        {
            RemoveFromCollection(item);
            IsBusy = false;
        }
                
        /// <summary>
        /// Collection.Clear raises a Reset that already empties the filtered view. Setting Filter
        /// to an empty string always takes the refill path, and with an empty base that leaves the
        /// view empty.
        /// </summary>
        public  void Clear()
        {
            Collection.Clear();
            FilteredCollection.Clear();
            FilteredCollection.Filter = "";

            if(getLastChangeSubscription != null)
            {
                getLastChangeSubscription.Dispose();
            }
        }

        /// <summary>
        /// An empty CognexUID marks the item as new. After the server add, the stored item is
        /// fetched by name and appended; otherwise the item is sent as an edit.
        /// </summary>
        public  void AddUpdate(T item, string name)
        {
            IsBusy = true;

            if (string.IsNullOrEmpty(item.CognexUID))
            {
                if (addSubscription != null) addSubscription.Dispose();

                addSubscription = AddUpdateOperation(new List<T> {item})
                    .ObserveOnDispatcher()
                    .Subscribe(d => { }, HandleErrors, () => AddSuccessfull(name));
            }
            else
            {
                Edit(new List<T> {item});
            }
        }


        /// <summary>
        /// An empty list returns without touching IsBusy.
        /// </summary>
        public  void AddUpdate(List<T> items)
        {
            if (items.Count == 0)
            {
                return;
            }
                IsBusy = true;

                // Only the first item's CognexUID decides between add and edit for the whole list.
                // New items are followed by a full Load rather than a local patch.
                if (string.IsNullOrEmpty(items[0].CognexUID))
                                {
                                    if (addSubscription != null) addSubscription.Dispose();

                                    addSubscription = AddUpdateOperation(items)
                                        .ObserveOnDispatcher()
                                        .Subscribe(d => { }, HandleErrors, Load);
                                }
                                else
                                {
                                    Edit(items);
                                }
        }

        private void AddSuccessfull(string name)
        {
            if (getIDSubscription != null) getIDSubscription.Dispose();


            getIDSubscription = GetIDOperation(name)
                .ObserveOnDispatcher()
                .Subscribe(item => Collection.Add(item), HandleErrors, () => IsBusy = false);

            // Incremented when the fetch is subscribed, before the new item has arrived.
            _lastRefresh++;
        }

        /// <summary>
        /// Edits go through the same add/update server operation as additions.
        /// </summary>
        private void Edit(List<T> items)
        {
            if (editSubscription != null) editSubscription.Dispose();

            editSubscription = AddUpdateOperation(items)
                .ObserveOnDispatcher()
                .Subscribe(d => { }, HandleErrors, () => EditSuccessfull(items));
        }

        private void EditSuccessfull(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                var itemToEdit = Collection.FirstOrDefault(x => x.CognexUID.Equals(item.CognexUID));

                if (itemToEdit != null)
                {
                    var index = Collection.IndexOf(itemToEdit);
                    // Replacing by index raises Replace on Collection, and FilteredCollection
                    // forwards it. Items that are not already in Collection are not added.
                    Collection[index] = item;
                }
            }

            _lastRefresh++;
            IsBusy = false;
        }
    }
}
