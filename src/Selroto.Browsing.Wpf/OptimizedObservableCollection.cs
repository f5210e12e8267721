/*
 * Observable collection that can replace its whole contents with a single Reset notification
 * instead of one Clear event plus one Add event per item; other changes notify as usual.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Selroto.Browsing.Wpf
{
    public class OptimizedObservableCollection<T> : ObservableCollection<T>
    {
        private bool suppressEvents;

        public void Reset(IEnumerable<T> items)
        {
            this.Add(items, true);
        }

        public void Add(IEnumerable<T> items, bool reset = false)
        {
            if (reset)
            {
                // While this flag is set, OnCollectionChanged drops every event, so the Clear and
                // each Add stay silent; the one Reset below then tells bound views to reread the
                // whole list.
                suppressEvents = true;
                this.Clear();
                foreach (var item in items)
                    base.Add(item);
                suppressEvents = false;
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            else
            {
                // Without reset, each item raises its own Add notification.
                foreach (var item in items)
                    base.Add(item);
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (suppressEvents)
                return;
            base.OnCollectionChanged(e);
        }
    }
}
