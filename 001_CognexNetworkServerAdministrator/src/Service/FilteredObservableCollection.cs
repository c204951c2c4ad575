/*
 * Keeps a filtered mirror of a base ObservableCollection<T>. An item is shown when the filter is
 * null or empty, or when the comparator returns true for the item and the filter text. The
 * constructor copies every base item without filtering. Changes to the base are replayed by
 * _base_CollectionChanged, which matches entries by CognexUID and raises this list's own event
 * with indices into this list. Setting Filter either prunes the shown items or rebuilds them from
 * the base, and both paths raise a single Reset.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System;
using System.Linq;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.Administrator.Client.Service
{
    public class FilteredObservableCollection<T> : ObservableCollection<T>
        where T : class, IHasCognexUID
    {
        private readonly ObservableCollection<T> _base;
        /// <summary>
        /// Called only while the filter is non-empty, so a null comparator is never invoked as long
        /// as the filter stays empty.
        /// </summary>
        private readonly Func<T,string,bool > _comparator;
        private int _oldLength;
        private string _filter;
        public string Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                // A longer filter that extends the old one can only narrow the list, so only the
                // shown items are re-tested. Any other one rebuilds from the base. Example: "ab"
                // to "abc" filters down, and "abc" to "ab" or "ab" to "xyz" refills.
                _oldLength = _filter != null ? _filter.Length : 0;
                var oldFilter = _filter ?? string.Empty;
                _filter = value;
                // A null value makes _filter.Length throw here. To clear the filter, pass an empty
                // string, as ListSynchronizer.Clear does.
                if (_oldLength < _filter.Length && _filter.StartsWith(oldFilter, StringComparison.Ordinal))
                {
                    FilterDownCollection();
                }else
                {
                    FillUpCollection();
                }

                OnPropertyChanged(new PropertyChangedEventArgs("Filter"));
            }
        }

        public FilteredObservableCollection(ObservableCollection<T> baseCollection,Func<T,string,bool> comparator)
        {
            _base = baseCollection;
            _comparator = comparator;
            _base.CollectionChanged += _base_CollectionChanged;
           
            // Items is written directly, so no change events are raised during construction. No
            // filter is applied here because _filter starts out null.
            foreach (var item in _base)
            {
                Items.Add(item);
            }
        }

        void _base_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Stays Reset for Move and for a Replace whose old item is not shown.
            var newArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add: 
                    // Only the first new item is used, which matches ObservableCollection<T>
                    // raising one Add per Add or Insert call. The item is appended without being
                    // tested against the current filter, and the base's insert position is not
                    // kept.
                    if (e.NewItems.Count > 0)
                    {
                        Items.Add(e.NewItems[0] as T); 

                    }
                    // The index is looked up after appending, so it is the first entry with that
                    // CognexUID. Normally that is the new last position.
                    int indexInCurrentCollectionAdd = GetIndexInCurrentCollection(e.NewItems[0] as T);
                    newArgs = new NotifyCollectionChangedEventArgs(e.Action, e.NewItems[0], indexInCurrentCollectionAdd);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Matching is by CognexUID, so an entry is removed even when the base raised a
                    // different instance with the same UID.
                    int indexInCurrentCollectionRemove = GetIndexInCurrentCollection(e.OldItems[0] as T);
                    if (indexInCurrentCollectionRemove >= 0)
                    {
                        Items.RemoveAt(indexInCurrentCollectionRemove);
                    }
                    newArgs = new NotifyCollectionChangedEventArgs(e.Action, e.OldItems[0], indexInCurrentCollectionRemove);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // The replaced item is looked up, since the new one may carry another CognexUID.
                    // One not shown here is passed on as Reset.
                    int indexInCurrentCollectionReplace = GetIndexInCurrentCollection(e.OldItems[0] as T);
                    if (indexInCurrentCollectionReplace >= 0)
                    {
                        Items[indexInCurrentCollectionReplace] = e.NewItems[0] as T;
                        newArgs = new NotifyCollectionChangedEventArgs(e.Action, e.NewItems[0], e.OldItems[0], indexInCurrentCollectionReplace);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // The view is emptied and stays empty until Filter is set again or new items
                    // arrive from the base.
                    Items.Clear();
                    newArgs = e;
                 break;
            }
           // Raised once per base event, whichever branch ran.
           OnCollectionChanged(newArgs);

        }

        private int GetIndexInCurrentCollection(T item)
        {
            if (item == null)
            {
                return -1;
            }

            // Cast<int?> makes an empty match yield null rather than 0. Example: when there is no
            // match, FirstOrDefault returns null and the method returns -1. Without the cast, "not
            // found" would look the same as index 0.
            var index = Items.Where(i => i.CognexUID == item.CognexUID).Select(i => Items.IndexOf(i)).Cast<int?>().FirstOrDefault();

            return index == null ? -1 : (int) index;
        }

        private void FilterDownCollection()
        {

            // Walks backwards so RemoveAt never shifts an index that is still to be visited. When
            // the filter is empty, every item is kept.
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                if (!string.IsNullOrEmpty(_filter) &&
                    !_comparator(Items[i], _filter))
                {
                   Items.RemoveAt(i);
                }
            }

            // One Reset covers all the removals, because editing Items directly raises no per-item
            // events.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

        }

        private void FillUpCollection()
        {
            // Rebuilds the list in base order from scratch and applies the new filter to every
            // base item.
            Items.Clear();

            foreach (var item in _base) 
            {
                if (string.IsNullOrEmpty(_filter) || _comparator(item, _filter))
                {
                    Items.Add(item);
                }
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

        }
    }

}
