/*
 * Keeps a multiplayer server address, stores it as JSON in the application data directory, and can
 * add a fixed category to a downloaded category list. The storage class listens to the info's
 * onSave event, so each save the info raises writes the file. LoadFromStorage reads the file and
 * merges it into the same info instance through Update, so code that already holds a reference to
 * that instance sees the loaded values.
 */
using alroVel.IO;
using alroVel.Synchronization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.AR
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ApiMultiplayerServerInfo : dravivioSynchronizationObject
    {
        [JsonProperty("mpserver")]
        public string MPServer { get; set; }

        /// <summary>
        /// Passes the downloaded object to UpdateFromObject from the synchronization base class, so
        /// this instance keeps its identity instead of being replaced.
        /// </summary>
        public void Update(ApiMultiplayerServerInfo dowloaded)
        {
            UpdateFromObject(dowloaded);
        }

        protected override void CreateSynchronizer()
        {
            this._synchronizer = new ApiMultiplayerServerInfoSynchronizer(this);
        }
    }

    public class dravivioARDataFileStorage: dravivioSimpleStorageManager<ApiMultiplayerServerInfo>
    {
        private readonly System.IO.FileInfo saveFile;

        private readonly ApiMultiplayerServerInfo info;


        public dravivioARDataFileStorage(ApiMultiplayerServerInfo info)
        {
            this.info = info;

            this.saveFile = dravivioApplicationBackendConfig.DataDir.CreateFileInfo("ar_info.json");

            // Ties file writes to the info's own save event, so this storage object must be
            // created before any save it should persist.
            info.onSave += (s) => SaveToStorage();
        }

        public void LoadFromStorage()
        {
            var info = dravivioFileLoader<ApiMultiplayerServerInfo>.LoadJsonFromFile(saveFile);
            // When the loader returns null, the in-memory info is left as it was.
            if(info == null)
            {
                return;
            }
            this.info.Update(info);
        }

        public void SaveToStorage()
        {
            dravivioFileLoader<ApiMultiplayerServerInfo>.SaveJsonToFile(saveFile, this.info);
        }        
    }

    public static class dravivioARMockUtils
    {
        public static void AddARCategory(List<Category.dravivioCategory> downloaded)
        {
            // Adds the category only when no category with Id 19 is present, so calling this more
            // than once on the same list adds no duplicate.
            var tryFind = downloaded.Any(c => c.Id == 19);
            if (tryFind) return;
            var cat = new Category.dravivioCategory
            {
                Id = 19,
                Order = 0,
                Name = "Augmented Routes",
                Picture = "https://storage.googleapis.com/cdn.example/categories/routes/RouteCategoryAR.png"
            };
            downloaded.Add(cat);
        }
    }
}
