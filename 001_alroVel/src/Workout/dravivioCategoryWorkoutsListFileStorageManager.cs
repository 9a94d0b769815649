/*
 * Persists the category list to a per-user XML file and rebuilds it from that file. The
 * constructor ties the list's onSave to SaveToStorage, so each save of the list rewrites the file.
 * Loading recreates every stored category and re-attaches its workouts from the cache by id.
 */
using alroVel.IO;
using alroVel.User;
using log4net;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Workout
{
    public class dravivioCategoryWorkoutsListFileStorageManager : dravivioSimpleStorageManager<dravivioCategoryWorkoutsList>
    {
        FileInfo saveFile;

        dravivioCategoryWorkoutsList list;

        public dravivioCategoryWorkoutsListFileStorageManager(dravivioUser user, dravivioCategoryWorkoutsList list)
        {
            this.list = list;
            // This subscription is what makes each list save rewrite the file.
            list.onSave += new dravivioStorageAction(SaveCaller_onSave);

            DirectoryInfo dir = dravivioApplicationBackend.CreateUserDataSubdir(user.Id);
            this.saveFile = dir.CreateFileInfo("WorkoutCategories.xml");
        }

        void SaveCaller_onSave(dravivioIStorable storageObject)
        {
            this.SaveToStorage();
        }

        public void LoadFromStorage()
        {
            WorkoutCategories categories = dravivioFileLoader<WorkoutCategories>.LoadFromFile(this.saveFile);
            // A missing, empty or unreadable file loads as null and leaves the list unchanged.
            if ((categories == null) || (categories.Items == null))
            {
                return;
            }

            foreach (var item in categories.Items)
            {
                var catFav = this.list.AddCategory(item.Category);
                // This local shadows the list field; from here on it is the category's workout
                // list.
                var list = catFav.Workouts;

                if (item.WorkoutIds != null)
                {
                    foreach (int intervalId in item.WorkoutIds)
                    {
                        // Only the id is stored on disk, so each workout has to already be in the
                        // cache. Ids it cannot find are logged and skipped, not fetched.
                        var dt = list.AddFromCache(intervalId);
                        if (dt == null)
                        {
                            log.Error(string.Format("Workout not found in the cache, id={0}", intervalId));
                        }
                    }
                }
            }
        }

        public void SaveToStorage()
        {
            // Categories are written in their Order value, and each one becomes a snapshot of its
            // category and sorted workout ids.
            dravivioCategoryWorkoutsSerializable[] arr = list
                .OrderBy(cw => cw.Category.Order)
                .Select(cr => new dravivioCategoryWorkoutsSerializable(cr))
                .ToArray();

            dravivioFileLoader<WorkoutCategories>.SaveToFile(this.saveFile, new WorkoutCategories() { Items = arr });
        }

        public class WorkoutCategories
        {
            /// <summary>
            /// XmlElement on the array writes each item as a repeated CategoryWorkouts element with
            /// no wrapping element.
            /// </summary>
            [XmlElement("CategoryWorkouts")]
            public dravivioCategoryWorkoutsSerializable[] Items { get; set; }
        }

        static ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
    }
}
