/*
 * Base for storage managers that watch a notifying collection and turn its events into storage
 * hooks. LoadPersistantStorage must be given the collection before anything happens. From then on,
 * item saves, additions and removals call SaveStoreItem, AddStoreItem and RemoveStoreItem, which
 * subclasses override; by default they do nothing.
 */
using System;

namespace alroVel
{
    public class dravivioStorageManager<T>
    {
        dravivioCollectionNotificator<T> _items;

        protected dravivioCollectionNotificator<T> Items
        {
            get { return _items; }
            set
            {
                // A null collection is rejected, since every later step iterates or subscribes to
                // it.
                Preconditions.CheckArgumentNotNull(value, "Items set");
                _items = value;
            }
        }

        /// <summary>
        /// Items already in the collection get an onSave handler, and later items are handled
        /// through ItemAdded. Calling this twice on the same collection would subscribe every
        /// handler twice.
        /// </summary>
        public virtual void LoadPersistantStorage(dravivioCollectionNotificator<T> items)
        {
            Items = items;
            foreach (var item in Items)
            {
                dravivioIStorable iStore = item as dravivioIStorable;
                if (iStore != null)
                {
                    iStore.onSave += new dravivioStorageAction(item_onSave);
                }
            }
            this.Items.ItemAdded += new EventHandler(items_ItemAdded);
            this.Items.ItemRemoved += new EventHandler(items_ItemRemoved);
        }

        private void item_onSave(dravivioIStorable storageObject)
        {
            this.SaveStoreItem((T)storageObject);
        }

        /// <summary>
        /// The collection raises ItemAdded and ItemRemoved with the item as sender. That item must
        /// be a T, or the cast throws.
        /// </summary>
        private void items_ItemRemoved(object sender, EventArgs e)
        {
            dravivioIStorable iStore = sender as dravivioIStorable;
            if (iStore != null)
            {
                // Unsubscribing on removal stops a removed item's later saves from reaching this
                // manager.
                iStore.onSave -= item_onSave;
            }
            this.RemoveStoreItem((T)sender);
        }

        private void items_ItemAdded(object sender, EventArgs e)
        {
            dravivioIStorable iStore = sender as dravivioIStorable;
            if (iStore != null)
            {
                iStore.onSave += new dravivioStorageAction(item_onSave);
            }
            this.AddStoreItem((T)sender);
        }

        protected virtual void AddStoreItem(T storageObject)
        {
        }

        protected virtual void RemoveStoreItem(T storageObject)
        {
        }

        protected virtual void SaveStoreItem(T storageObject)
        {
        }
    }
}
