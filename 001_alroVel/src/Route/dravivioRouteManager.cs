/*
 * Manages a user's routes: category lists of route overviews, a shared overview cache, and the set
 * of downloaded full routes. The constructor builds the cache and the category list over it, lets
 * a subclass create the storage containers, and loads overviews before categories. It then loads
 * the downloaded routes and gives each one this user. Public methods look routes up in memory, or
 * start API operations for favourites, ratings, searches and downloads and update the local lists
 * and storage from their results. Searches run one at a time and report through the FindFinished
 * event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;
using alroVel.IO;
using alroVel.Category;

namespace alroVel.Route
{
    public abstract class dravivioRouteManager : dravivioSynchronizationContainer
    {
        private static ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
        
        public delegate void dravivioRouteManagerAction(dravivioRouteManager manager);
        public const int ROUTE_SEARCH_MAX_COUNT = 100;

        protected dravivioUser user;
        /// <summary>
        /// Full routes downloaded for this user. The constructor fills it from persistent storage
        /// and GetOrDownloadRoute extends it; AddOrUpdateDownloaded writes to it under a lock on
        /// the list itself.
        /// </summary>
        private dravivioCollectionNotificator<dravivioRoute> downloadedList = new dravivioCollectionNotificator<dravivioRoute>();
        protected dravivioCategoryRoutesList categoryRoutesList;
        protected dravivioRouteOverviewCache routeOverviewCache;


        protected dravivioSimpleStorageManager<dravivioCategoryRoutesList> categoriesContainer;
        protected dravivioSimpleStorageManager<dravivioRouteOverviewCache> routeOverviewContainer;
        protected dravivioStorageManager<dravivioRoute> routeDetailContainer;

        /// <summary>
        /// Holds the category list as the sole entry that SubSyncObjects returns.
        /// </summary>
        private dravivioISynchronizable[] subSyncObjects;

        public dravivioRouteManager(dravivioUser user)
        {
            this.user = user;

            this.routeOverviewCache = new dravivioRouteOverviewCache();
            this.categoryRoutesList = new dravivioCategoryRoutesList(user, routeOverviewCache);

            this.subSyncObjects = new dravivioISynchronizable[] { this.categoryRoutesList };

            // SetupContainers must assign all three container fields. The base version does
            // nothing, so a subclass that leaves them null makes the Load calls below throw.
            SetupContainers();

            // Overviews load into the shared cache before the category lists, which were built
            // over that same cache.
            routeOverviewContainer.LoadFromStorage();
            categoriesContainer.LoadFromStorage();

            (routeOverviewContainer as dravivioRouteOverviewCacheFileStorageManager)?.ReleaseLoadedObject();

            // After loading, every downloaded route gets this manager's user as Owner, which later
            // calls such as the detail synchronizer pass to their API operations.
            routeDetailContainer.LoadPersistantStorage(this.downloadedList);

            foreach (dravivioRoute route in downloadedList)
            {
                route.Owner = user;
            }
        }

        public override dravivioISynchronizable[] SubSyncObjects
        {
            get { return subSyncObjects; }
        }

        protected virtual void SetupContainers()
        { }

        /// <summary>
        /// Categories sorted by their Order value; a new array is built on each read.
        /// </summary>
        public dravivioCategory[] Categories
        {
            get
            {
                return this.categoryRoutesList
                .Select(crl => crl.Category)
                .OrderBy(c => c.Order)
                        .ToArray();
            }
        }

        public dravivioCategory GetCategoryById(int id)
        {
            // Returns null when the category list has no entry with this ID.
            return categoryRoutesList.GetByCategoryId(id)?.Category;
        }

        /// <summary>
        /// Favourites list, looked up by the Favourites category ID; null when that category is
        /// absent.
        /// </summary>
        [VisibleForTestOnly]
        internal dravivioSynchronizableCollection<dravivioRouteOverview> FavouriteRoutes
        {
            get { return GetRouteOverviewsByCategoryId((int)GlobalConstants.Categories.Favourites); }
        }

        public dravivioSynchronizableCollection<dravivioRouteOverview> GetRouteOverviewsByCategoryId(int id)
        {
            // Null when the category is missing. The warning is only logged, and callers still get
            // null and must check it.
            var retVal = categoryRoutesList.GetByCategoryId(id)?.Routes;
            if (retVal == null)
            {
                log.Warn($"Category id {id} not found.");
            }
            return retVal;
        }

        /// <summary>
        /// Adds or removes a route from favourites. If the route's flag already matches the
        /// request, only the local favourites list is updated and no API call is made. Otherwise
        /// the server is asked, and on success the flag and the local list are updated. Returns
        /// false when the operation fails or reports false. Any type other than Add or Remove
        /// throws InvalidEnumArgumentException.
        /// </summary>
        public async Task<bool> FavouriteOperation(dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType type, dravivioRouteOverview route)
        {
            // Reads FavouriteRoutes and discards the value; the getter logs a warning when the
            // favourites category is missing.
            _ = this.FavouriteRoutes;

            // The parameter is expected to be the cached instance. A different object with the
            // same ID is only logged, and the method goes on with the parameter.
            dravivioRouteOverview overview = routeOverviewCache[route.ID];
            if (overview != null && overview != route)
            {
                log.Error("FavouriteRouteOperation: cached route overview not same as param.");
            }

            if (type == dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType.Add)
            {
                // Example: Add on a route already marked favourite only makes sure it is in the
                // local list, then returns true without a server call.
                if (route.IsFavourite)
                {
                    FavouriteAdd(route);
                    return true;
                }
            }
            else if (type == dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType.Remove)
            {

                if (!route.IsFavourite)
                {
                    FavouriteRemove(route);
                    return true;
                }
            }
            else throw new InvalidEnumArgumentException();

            dravivioApiOpeationFavouriteRoute opFavourite = new dravivioApiOpeationFavouriteRoute(user, route.ID, type);

            await opFavourite.Start();

            bool status = opFavourite.Result;

            // Both the operation's success and its boolean result must hold; otherwise the flag
            // and the list stay unchanged.
            if (!opFavourite.Success || !status)
            {
                return false;
            }

            if (type == dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType.Add)
            {
                route.IsFavourite = true;
                FavouriteAdd(route);
            }
            else if (type == dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType.Remove)
            {
                route.IsFavourite = false;
                FavouriteRemove(route);
            }
            else throw new InvalidEnumArgumentException();

            return true;
        }

        private void FavouriteAdd(dravivioRouteOverview route)
        {
            // Does nothing when the favourites category is missing. It adds only if no route with
            // the same ID is present, so repeated adds don't duplicate, and it saves the list only
            // after a change.
            var favs = FavouriteRoutes;
            if (favs == null)
            {
                return;
            }

            var fav = favs.GetById(route.ID);
            if (fav == null)
            {
                favs.Add(route);
                favs.SaveWithoutSynchronization();
            }
        }

        private void FavouriteRemove(dravivioRouteOverview route)
        {
            var favs = FavouriteRoutes;
            if (favs == null)
            {
                return;
            }

            // Uses the list's own instance found by ID, since the passed overview may be a
            // different object from the one stored in the list.
            route = favs.GetById(route.ID);

            if (route != null)
            {
                favs.Remove(route);
                favs.SaveWithoutSynchronization();
            }
        }

        /// <summary>
        /// Sends a rating with a comment for the route ID and returns the operation's result.
        /// </summary>
        public async Task<bool> AddComment(int routeId, int rating, string comment)
        {
            dravivioApiOperationRateRoute apiOperation = new dravivioApiOperationRateRoute(this.user, routeId, rating, comment);

            await apiOperation.Start();
            return apiOperation.Result;
        }


        public dravivioRoute GetDownloadedRouteById(int id)
        {
            // Linear search; returns null when no downloaded route has this ID.
            return this.downloadedList.FirstOrDefault(obj => obj.Id == id);
        }


        #region Routes Find

        /// <summary>
        /// Weak event that backs FindFinished; it is raised through CallEvent when a search ends,
        /// whether it succeeded or failed.
        /// </summary>
        private dravivioWeakEvent<dravivioRouteManagerAction> _FindFinished;
        public event dravivioRouteManagerAction FindFinished
        {
            add { this._FindFinished += value; }
            remove { this._FindFinished -= value; }
        }

        private dravivioRouteOverview[] findResult;
        private dravivioApiOperationRouteFind opFind;

        /// <summary>
        /// Returns false and starts nothing if a search is already running. findResult is cleared
        /// first, so FindingRoutesResult reads null until the finish handler sets it.
        /// </summary>
        public bool BeginFind(dravivioRouteFindRequest request)
        {
            if (this.opFind != null)
            {
                return false;
            }

            this.opFind = new dravivioApiOperationRouteFind(this.user, request);
            this.opFind.onFinish += opFind_onFinish;

            findResult = null;
            this.opFind.Start();
            return true;
        }

        public async Task<dravivioRouteOverview[]> DownloadRouteOverviews(params int[] ids)
        {
            // Fetches overviews for the given IDs from the server; nothing is added to the cache
            // here.
            dravivioApiOperationRouteEnum opGet = new dravivioApiOperationRouteEnum(this.user, ids);
            await opGet.Start();

            return opGet.Result;
        }

        /// <summary>
        /// Checks the overview cache first, then the overview of a downloaded route; returns null
        /// if neither has the ID.
        /// </summary>
        public dravivioRouteOverview GetRouteOverviewById(int id)
        {
            dravivioRouteOverview overview = this.routeOverviewCache[id];
            if (overview != null)
            {
                return overview;
            }

            overview = this.GetDownloadedRouteById(id)?.OverView;
            if (overview != null)
            {
                return overview;
            }

            return null;
        }

        public dravivioRouteOverview[] FindingRoutesResult
        {
            get { return this.findResult; }
        }

        public bool FindingInProgress
        {
            get { return this.opFind != null; }
        }

        private void opFind_onFinish(dravivioApiOperation op)
        {
            // On failure the result becomes an empty array rather than null, so listeners can tell
            // a failed search that has finished from one still running.
            if (!op.Success)
            {
                opFind = null;
                findResult = new dravivioRouteOverview[0];
                CallEvent(_FindFinished, this);
                return;
            }

            // The result is read before opFind is cleared, because it is taken from the field, not
            // from the op argument.
            findResult = opFind.Result;
            opFind = null;
            CallEvent(_FindFinished, this);
        }

        /// <summary>
        /// With the handler detached, a later finish of the cancelled operation raises no event and
        /// leaves findResult as it is, and a new search can start at once.
        /// </summary>
        public void CancelFindRoutes()
        {
            if (opFind != null)
            {
                opFind.onFinish -= opFind_onFinish;
                opFind = null;
            }
        }

        #endregion

        #region Route

        /// <summary>
        /// Returns the downloaded route if one is present; otherwise it downloads the detail, sets
        /// its owner and stores it. Any non-null route then has Synchronize called on it, so a
        /// freshly downloaded route also starts a sync. Returns null if the download yields
        /// nothing.
        /// </summary>
        public async Task<dravivioRoute> GetOrDownloadRoute(int id)
        {
            dravivioRoute retVal = this.GetDownloadedRouteById(id);
            if (retVal == null)
            {
                dravivioApiOperationRouteDetail opDownload = new dravivioApiOperationRouteDetail(this.user, id);

                await opDownload.Start();

                retVal = opDownload.Result;
                if (retVal != null)
                {
                    retVal.Owner = this.user;
                    AddOrUpdateDownloaded(retVal);
                }
            }
            if (retVal != null)
            {
                retVal.Synchronize();
            }

            return retVal;
        }
        #endregion

        #region Storage

        public override void Save()
        {
            // Category lists are saved explicitly before the base save.
            categoryRoutesList.SaveWithoutSynchronization();
            base.Save();
        }

        /// <summary>
        /// After the base forces synchronization, clears the last-synchronization timestamps of
        /// every category's overview list and of every downloaded route. If the base refuses, it
        /// returns false and clears nothing.
        /// </summary>
        public override bool ForceSynchronize()
        {
            if (base.ForceSynchronize() == false)
            {
                return false;
            }

            foreach (dravivioCategoryRoutes crl in categoryRoutesList)
            {
                dravivioRouteOverviewList routesInCategory = crl.Routes;
                routesInCategory.ClearLastSynchronizationTimestamp();
            }

            foreach (dravivioRoute downloaded in downloadedList)
            {
                downloaded.ClearAllLastSynchronizationTimestamps();
            }

            return true;
        }

        /// <summary>
        /// Under the list lock, an existing route with the same ID is updated in place and saved,
        /// which keeps the instance that others hold. A route with a new ID is appended and saved.
        /// </summary>
        private void AddOrUpdateDownloaded(dravivioRoute downloaded)
        {
            lock (this.downloadedList)
            {
                dravivioRoute dList = GetDownloadedRouteById(downloaded.Id);
                if (dList != null)
                {
                    dList.UpdateFromObject(downloaded);
                    dList.SaveWithoutSynchronization();
                }
                else
                {
                    this.downloadedList.Add(downloaded);
                    downloaded.SaveWithoutSynchronization();
                }
            }
        }


        #endregion
    }
}
