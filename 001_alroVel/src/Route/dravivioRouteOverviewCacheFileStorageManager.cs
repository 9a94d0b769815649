/*
 * Persists the shared route overview cache to RouteOverviews.xml in the user's data directory.
 * Loading adds the stored overviews to the cache. Saving writes every cached overview sorted by
 * ID, and the cache's onSave event triggers a save. The loaded wrapper object is kept until
 * ReleaseLoadedObject drops it.
 */
using alroVel.Category;
using alroVel.IO;
using alroVel.Synchronization;
using alroVel.User;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace alroVel.Route
{
    public class dravivioRouteOverviewCacheFileStorageManager : dravivioSimpleStorageManager<dravivioRouteOverviewCache>
    {
        private FileInfo saveFile;
        private dravivioRouteOverviewCache cache;
        /// <summary>
        /// Holds the deserialized wrapper from the last load, even when it is null or empty; the
        /// route manager releases it right after loading.
        /// </summary>
        object loadedObject;

        public dravivioRouteOverviewCacheFileStorageManager(dravivioUser user, dravivioRouteOverviewCache cache)
        {
            this.cache = cache;
            this.cache.onSave += SaveCaller_onSave;

            DirectoryInfo userDataDir = dravivioApplicationBackend.CreateUserDataSubdir(user.Id, null);
            this.saveFile = userDataDir.CreateFileInfo("RouteOverviews.xml");
        }

        private void SaveCaller_onSave(dravivioIStorable storageObject)
        {
            this.SaveToStorage();
        }

        public void LoadFromStorage()
        {
            RouteOverviews routes = dravivioFileLoader<RouteOverviews>.LoadFromFile(this.saveFile);

            this.loadedObject = routes;

            // A null result or a null item array leaves the cache unchanged.
            if (routes == null || routes.Items == null)
            {
                return;
            }
            else
            {
                cache.AddRange(routes.Items);
            }
        }

        public void ReleaseLoadedObject()
        {
            loadedObject = null;
        }

        public void SaveToStorage()
        {
            GC.Collect();

            // Sorting by ID keeps the order in the file stable between saves.
            dravivioRouteOverview[] items = cache.Values.OrderBy(o => o.ID).ToArray();
            RouteOverviews routes = new RouteOverviews()
            {
                Items = items
            };

            dravivioFileLoader<RouteOverviews>.SaveToFile(this.saveFile, routes);
        }

        public class RouteOverviews
        {
            [XmlElement("RouteOverview")]
            public dravivioRouteOverview[] Items { get; set; }
        }
    }
}
