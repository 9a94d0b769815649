/*
 * Persists the category route list as RouteCategories.xml in the user's data directory. Each time
 * the list raises its save event, the whole list is written again. Loading rebuilds each category
 * and fills its route list from the overview cache by route id.
 */
using alroVel.IO;
using System.Xml.Serialization;
using System.Linq;
using alroVel.User;

namespace alroVel.Route
{
    public class dravivioCategoryRoutesListFileStorageManager : dravivioSimpleStorageManager<dravivioCategoryRoutesList>
    {
        private static log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        private System.IO.FileInfo saveFile;

        private dravivioCategoryRoutesList list;

        public dravivioCategoryRoutesListFileStorageManager(dravivioUser user, dravivioCategoryRoutesList list)
        {
            this.list = list;
            this.list.onSave += SaveCaller_onSave;
            System.IO.DirectoryInfo dir = dravivioApplicationBackend.CreateUserDataSubdir(user.Id);
            this.saveFile = dir.CreateFileInfo("RouteCategories.xml");
        }

        private void SaveCaller_onSave(dravivioIStorable storageObject)
        {
            this.SaveToStorage();
        }

        /// <summary>
        /// XML root wrapper that writes each category as a CategoryRoutes element.
        /// </summary>
        public class RouteCategories
        {
            [XmlElement("CategoryRoutes")]
            public dravivioCategoryRoutesSerializable[] Items { get; set; }
        }

        public void LoadFromStorage()
        {
            RouteCategories serialized = dravivioFileLoader<RouteCategories>.LoadFromFile(this.saveFile);
            // If the loader yields nothing or no items, the list is left as it was.
            if (serialized == null || serialized.Items == null)
                return;

            foreach (dravivioCategoryRoutesSerializable serRouteCategories in serialized.Items)
            {
                dravivioRouteOverviewList routeOverviewList = this.list.AddCategory(serRouteCategories.Category).Routes;

                //route id list
                if (serRouteCategories.RouteIds != null)
                {
                    foreach (int id in serRouteCategories.RouteIds)
                    {
                        // An id the cache does not hold is logged and skipped, so the category
                        // loads without that route.
                        if (routeOverviewList.AddFromCache(id) == null)
                            log.Error(string.Format("Route not found in the cache, id={0}", id));
                    }
                }
            }
        }

        public void SaveToStorage()
        {
            //create serializable categories
            var ser = this.list.OrderBy(cr => cr.Category.Order).Select(cr => new dravivioCategoryRoutesSerializable(cr)).ToArray();

            RouteCategories full = new RouteCategories() { Items = ser };
            dravivioFileLoader<RouteCategories>.SaveToFile(this.saveFile, full);
        }
    }
}
