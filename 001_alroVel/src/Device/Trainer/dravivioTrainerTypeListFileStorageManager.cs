/*
 * Persists the trainer type list to Trainers.xml in the data directory and loads it back, falling
 * back to the built-in resource when the file yields nothing. It is bound to one list: it writes
 * the whole list each time that list raises onSave, and loading accepts only that same list.
 */
using alroVel.IO;
using System;
using System.IO;
using System.Xml.Serialization;

namespace alroVel.Device.Trainer
{
    public class dravivioTrainerTypeListFileStorageManager : dravivioStorageManager<dravivioTrainerType>
    {
        FileInfo _saveFile;
        dravivioTrainerTypeList _trainerList;
        public dravivioTrainerTypeListFileStorageManager(dravivioTrainerTypeList trainerList)
        {
            _trainerList = trainerList;
            _saveFile = dravivioApplicationBackendConfig.DataDir.CreateFileInfo("Trainers.xml");
            _trainerList.onSave += TrainerList_onSave;
        }

        private void TrainerList_onSave(dravivioIStorable storageObject)
        {
            var types = new TrainerTypes()
            {
                Items = _trainerList.ToArray()
            };

            dravivioFileLoader<TrainerTypes>.SaveToFile(_saveFile.FullName, types);
        }

        public class TrainerTypes
        {
            [XmlElement("TrainerType")]
            public dravivioTrainerType[] Items { get; set; }
        }
        

        public override void LoadPersistantStorage(dravivioCollectionNotificator<dravivioTrainerType> itemsList)
        {
            if(itemsList != _trainerList) { throw new ArgumentException("itemsList not _trainerList"); }

            TrainerTypes trainerItems = dravivioFileLoader<TrainerTypes>.LoadFromFile(_saveFile.FullName);
            // A null result, missing Items and zero items all count as nothing saved, so the
            // embedded resource is used instead. Loaded items are appended to whatever the list
            // already holds.
            if (trainerItems == null || trainerItems.Items == null || trainerItems.Items.Length == 0)
            {
                trainerItems = Properties.Resources.Trainers.LoadXmlFromString<TrainerTypes>();
            }
            if (trainerItems != null && trainerItems.Items != null)
            {
                _trainerList.AddRange(trainerItems.Items);
            }
            Items = _trainerList;
        }
    }
}
