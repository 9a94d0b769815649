/*
 * Persists the workout cache to a per-user "Workouts.xml" file. The constructor subscribes to the
 * cache's onSave, so each cache Save writes the file. LoadFromStorage reads the file and fills the
 * cache through AddRange. Workouts is the XML root wrapper.
 */
using alroVel.User;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using alroVel.IO;

namespace alroVel.Workout
{
    public class dravivioWorkoutCacheFileStorageManager :
        dravivioSimpleStorageManager<dravivioWorkoutCache>
    {
        /// <summary>
        /// XmlElement makes each array entry a "Workout" element directly under the root, with no
        /// enclosing array element.
        /// </summary>
        public class Workouts
        {
            [XmlElement("Workout")]
            public dravivioWorkout[] Items { get; set; }
        }

        FileInfo saveFile;
        dravivioWorkoutCache cache;
        /// <summary>
        /// Holds the last loaded wrapper until ReleaseLoadedObject is called.
        /// </summary>
        object loadedObject;


        public dravivioWorkoutCacheFileStorageManager(dravivioUser user,
            dravivioWorkoutCache cache)
        {
            this.cache = cache;
            //pri ulozeni cache
            this.cache.onSave += SaveCaller_onSave;

            //nacitanim sa naplni cache z disku, takze sa nemusime o nic starat

            //init
            DirectoryInfo userDir = dravivioApplicationBackend.CreateUserDataSubdir(user.Id);
            saveFile = userDir.CreateFileInfo("Workouts.xml");
        }

        void SaveCaller_onSave(dravivioIStorable storageObject)
        {
            SaveToStorage();
        }


        /// <summary>
        /// A missing or empty file yields null or a null Items array, and in both cases the cache
        /// is left untouched.
        /// </summary>
        public void LoadFromStorage()
        {
            Workouts loaded = dravivioFileLoader<Workouts>.LoadFromFile(saveFile);
            loadedObject = loaded;

            //nie je co nacitat alebo je prazdny subor
            if (loaded == null || loaded.Items == null)
            {
                return;
            }

            //naplnenie cache
            cache.AddRange(loaded.Items);
        }

        public void ReleaseLoadedObject()
        {
            loadedObject = null;
        }

        public void SaveToStorage()
        {
            // Forces a collection before cache.Values is read. Because the cache holds workouts
            // weakly, what Values yields can depend on which workouts are still reachable.
            GC.Collect();

            //serializacia
            dravivioWorkout[] all = cache.Values.OrderBy(w => w.Id).ToArray();
            dravivioFileLoader<Workouts>.SaveToFile(saveFile, new Workouts()
            {
                Items = all
            });
        }
    }
}
