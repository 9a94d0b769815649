/*
 * Presents a list that grows page by page from an IItemsProvider, with the loading object kept at
 * the end as a placeholder that triggers the next fetch when it is read. StartLoading leaves the
 * placeholder alone in the list. When the indexer reads the last index, finds the placeholder
 * there and no load is running, it fetches PageSize items on a worker task. Execute.OnUIThread
 * returns the result to the UI thread. There PopulatePage swaps the placeholder for the items and
 * appends a new one unless the page came back short; a Reset notification, IsLoading = false and
 * LoadingFinished follow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace EvriNia.Helper.DataVirtualization
{
	public class LazyLoadingCollection<T>
		: IList<T>, IList, INotifyCollectionChanged, INotifyPropertyChanged
		where T : class
	{
		/// <summary>
		/// Number of items requested per fetch; a page with fewer items than this ends loading.
		/// </summary>
		private readonly int _pageSize = 100;
		private readonly IItemsProvider<T> _itemsProvider;
		/// <summary>
		/// Placeholder kept as the last item while more pages may exist; the indexer compares
		/// against it by reference.
		/// </summary>
		private readonly T _loadingObject;

		public event NotifyCollectionChangedEventHandler CollectionChanged;
		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler<EventArgs> LoadingFinished;

		private List<T> _items = new List<T>();
		private bool _isLoading;

		public LazyLoadingCollection(IItemsProvider<T> itemsProvider, int pageSize = 100, T loadingObject = null)
		{
			_itemsProvider = itemsProvider;
			_pageSize = pageSize;
			_loadingObject = loadingObject;
		}

		/// <summary>
		/// Leaves the page size at 100 and the loading object null.
		/// </summary>
		public LazyLoadingCollection(IItemsProvider<T> itemsProvider)
		{
			_itemsProvider = itemsProvider;
		}

		public IItemsProvider<T> ItemsProvider
		{
			get { return _itemsProvider; }
		}

		public int PageSize
		{
			get { return _pageSize; }
		}

		public T LoadingObject
		{
			get { return _loadingObject; }
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public bool IsLoading
		{
			get { return _isLoading; }
			set
			{
				// Unchanged values return early, so PropertyChanged fires only on a real
				// transition.
				if (value == _isLoading) return;
				_isLoading = value;
				OnPropertyChanged("IsLoading");
			}
		}

		/// <summary>
		/// Resets to a single placeholder, so the next read of index 0 fetches the first page at
		/// offset 0.
		/// </summary>
		public void StartLoading()
		{
			_items.Clear();
			_items.Add(LoadingObject);
			OnCollectionReset();
		}

		protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			var handler = CollectionChanged;
			if (handler != null)
				handler(this, e);
		}

		private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
		{
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));
		}

		private void OnCollectionReset()
		{
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, e);
		}

		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			var eventArgs = new PropertyChangedEventArgs(propertyName);
			OnPropertyChanged(eventArgs);
		}

		protected virtual void OnLoadingFinished()
		{
			var handler = LoadingFinished;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		public T this[int index]
		{
			get
			{
				var item = _items[index];
				// The placeholder's index equals the number of real items before it, so it doubles
				// as the fetch offset. The IsLoading check keeps repeated reads during a fetch
				// from starting more loads.
				if (!IsLoading && index == Count - 1 && item == LoadingObject)
					LoadPage(index);
				return item;
			}
			set { throw new NotSupportedException(); }
		}

		#region IEnumerable, IEnumerable<T>

		/// <summary>
		/// Enumerates through the indexer, so reaching the placeholder while idle starts a page
		/// load just as a binding read would.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
			{
				yield return this[i];
			}
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region IList, IList<T>

		public void Add(T item)
		{
			Insert(Count, item);
		}
		/// <summary>
		/// Returns the index the item was appended at, read before Add changes Count.
		/// </summary>
		int IList.Add(object value)
		{
			int index = Count;
			Add((T)value);
			return index;
		}

		bool IList.Contains(object value)
		{
			return Contains((T)value);
		}
		public bool Contains(T item)
		{
			return _items.Contains(item);
		}

		public void Clear()
		{
			_items.Clear();
			OnCollectionReset();
		}

		int IList.IndexOf(object value)
		{
			return IndexOf((T)value);
		}
		public int IndexOf(T item)
		{
			return _items.IndexOf(item);
		}

		public void Insert(int index, T item)
		{
			_items.Insert(index, item);
			OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
		}
		void IList.Insert(int index, object value)
		{
			Insert(index, (T)value);
		}

		public void RemoveAt(int index)
		{
			// Reads through the indexer, so removing the trailing placeholder while idle also
			// starts a load.
			T removedItem = this[index];
			_items.RemoveAt(index);
			OnCollectionChanged(NotifyCollectionChangedAction.Remove, removedItem, index);
		}
		public bool Remove(T item)
		{
			int index = IndexOf(item);
			if (index < 0)
				return false;
			RemoveAt(index);
			return true;
		}
		void IList.Remove(object value)
		{
			Remove((T)value);
		}
		object IList.this[int index]
		{
			get { return this[index]; }
			set { throw new NotSupportedException(); }
		}
		public void CopyTo(T[] array, int arrayIndex)
		{
			_items.CopyTo(array, arrayIndex);
		}
		void ICollection.CopyTo(Array array, Int32 index)
		{
			CopyTo((T[])array, index);
		}
		public object SyncRoot
		{
			get { return this; }
		}
		public bool IsSynchronized
		{
			get { return false; }
		}
		public bool IsReadOnly
		{
			get { return true; }
		}
		public bool IsFixedSize
		{
			get { return false; }
		}

		#endregion

		#region Loading

		/// <summary>
		/// Example with PageSize 100: [P] plus 100 items becomes [i0..i99, P], Count 101. A later
		/// read of index 100 fetches offset 100; 40 items make end true, giving [i0..i139] with no
		/// placeholder.
		/// </summary>
		private void PopulatePage(IList<T> newItems, bool end)
		{
			// Drops the last item, expected to be the placeholder; an empty list removes nothing.
			if (_items.Count > 0)
				_items.RemoveAt(_items.Count - 1);
			if (newItems != null)
				_items.AddRange(newItems);
			if (!end)
				_items.Add(LoadingObject);
		}

		private void LoadPage(int offset)
		{
			// Set before the task starts, so reads made in the meantime see a load in progress.
			IsLoading = true;
			Task.Run(() => LoadPageWork(offset));
		}

		/// <summary>
		/// Runs off the UI thread. A failed fetch only clears IsLoading and leaves the placeholder,
		/// so a later read of the last index retries; LoadingFinished is not raised.
		/// </summary>
		private async void LoadPageWork(int offset)
		{
			try
			{
				var newItems = await ItemsProvider.FetchRange(offset, PageSize);

				bool end = IsItemsEnd(newItems);
				Execute.OnUIThread(() => LoadPageCompleted(offset, newItems, end));
			}
			catch (Exception)
			{
				Execute.OnUIThread(() => IsLoading = false);
			}
		}

		private bool IsItemsEnd(IList<T> newItems)
		{
			// A null result counts as the end, as does any page shorter than PageSize.
			return newItems == null || newItems.Count < PageSize;
		}

		private void LoadPageCompleted(int offset, IList<T> newItems, bool end)
		{
			// The finally clears IsLoading even if PopulatePage or a CollectionChanged handler
			// throws; LoadingFinished runs only when neither did.
			try
			{
				PopulatePage(newItems, end);
				OnCollectionReset();
			}
			finally
			{
				IsLoading = false;
			}
			OnLoadingFinished();
		}

		#endregion
	}
}
