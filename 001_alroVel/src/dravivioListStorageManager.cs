/*
 * Keeps a whole list of T in one XML file, with a List root and one Item element per entry, under
 * the data subdirectory created for the user's Id. Loading appends the file's entries to the given
 * collection before the base class's own loading runs. Every save rewrites the full file from the
 * base class's Items. When saveWithList is false, a save happens on each add, remove or item save;
 * otherwise it happens only when the storable list raises onSave.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using alroVel.IO;
using alroVel.User;

namespace alroVel
{
    /// <summary>
    /// Stores a whole list in one XML file of the user's data dir.
    /// </summary>
    public class dravivioListStorageManager<T> : dravivioStorageManager<T>
    {
        private readonly FileInfo file;
        private readonly bool saveWithList;

        /// <param name="list">Storable list whose save also saves the file (or null).</param>
        /// <param name="saveWithList">Save only when the list saves itself, not on every added, removed or saved item.</param>
        public dravivioListStorageManager(dravivioUser user, dravivioIStorable list, string fileName, bool saveWithList)
        {
            this.file = dravivioApplicationBackend.CreateUserDataSubdir(user.Id).CreateFileInfo(fileName);
            this.saveWithList = saveWithList;
            if (list != null)
            {
                // The list's onSave always triggers a file write, whatever saveWithList is.
                list.onSave += List_onSave;
            }
        }

        public override void LoadPersistantStorage(dravivioCollectionNotificator<T> items)
        {
            var loaded = dravivioFileLoader<ListFile>.LoadFromFile(file);
            // A null result, or a file without Item elements, adds nothing to the collection; the
            // base load still runs.
            if (loaded != null && loaded.Items != null)
            {
                items.AddRange(loaded.Items);
            }
            base.LoadPersistantStorage(items);
        }

        private void List_onSave(dravivioIStorable storageObject)
        {
            SaveList();
        }

        protected override void AddStoreItem(T storageObject)
        {
            // With saveWithList false, every single change rewrites the whole list, not just the
            // changed item.
            if (!saveWithList)
            {
                SaveList();
            }
        }

        protected override void RemoveStoreItem(T storageObject)
        {
            if (!saveWithList)
            {
                SaveList();
            }
        }

        protected override void SaveStoreItem(T storageObject)
        {
            if (!saveWithList)
            {
                SaveList();
            }
        }

        private void SaveList()
        {
            // Nothing is written while the base class has no Items collection.
            if (Items != null)
            {
                dravivioFileLoader<ListFile>.SaveToFile(file, new ListFile { Items = Items.ToArray() });
            }
        }

        /// <summary>
        /// The XmlRoot and XmlElement names set the file's layout, so renaming them breaks reading
        /// files already saved.
        /// </summary>
        [XmlRoot("List")]
        public class ListFile
        {
            [XmlElement("Item")]
            public T[] Items { get; set; }
        }
    }
}
