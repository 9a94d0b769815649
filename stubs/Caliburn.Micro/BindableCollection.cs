// Stands in for Caliburn.Micro's BindableCollection<T>: an observable collection that raises its changes on the UI thread.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Caliburn.Micro
{
    public class BindableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Only the change events go to the UI thread here; Caliburn.Micro also moves the change
        /// itself there.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            Execute.OnUIThread(() => base.OnCollectionChanged(e));
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            Execute.OnUIThread(() => base.OnPropertyChanged(e));
        }
    }
}
