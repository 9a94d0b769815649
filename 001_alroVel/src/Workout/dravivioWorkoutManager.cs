/*
 * Keeps a user's workouts grouped by category, backed by a shared workout cache, and wraps the
 * server operations for passes, favourites, search, download, import and renaming. The constructor
 * builds the cache and the category list, lets a subclass create the two storage containers, and
 * then loads both; the category list is the only sub-object handed to synchronization. Server
 * results are merged into local categories by fixed ids (3 for favourites, 2 for imports, 11 for
 * TP WOD imports) and saved without synchronization. Search runs one request at a time and reports
 * completion through a weak event.
 */
using alroVel.Api;
using alroVel.Cache;
using alroVel.Category;
using alroVel.Synchronization;
using alroVel.User;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace alroVel.Workout
{
	public abstract class dravivioWorkoutManager : dravivioSynchronizationContainer
	{
		public const int WORKOUT_SEARCH_MAX_COUNT = 100;

		protected dravivioUser user;
		protected dravivioCategoryWorkoutsList categoryWorkoutsList;
		protected dravivioWorkoutCache workoutCache;

		protected dravivioSimpleStorageManager<dravivioCategoryWorkoutsList> categoriesContainer;
		protected dravivioSimpleStorageManager<dravivioWorkoutCache> workoutContainer;

		private dravivioISynchronizable[] subSyncObjects;

		private static ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

		public dravivioWorkoutManager(dravivioUser user)
			 : base()
		{
			this.user = user;

			// The cache is created before the category list because the list is given the cache.
			workoutCache = new dravivioWorkoutCache();

			categoryWorkoutsList = new dravivioCategoryWorkoutsList(user, workoutCache);

			subSyncObjects = new dravivioISynchronizable[] { categoryWorkoutsList };

			//
			// Create container objects.
			//
			SetupContainers();

			//
			// Load saved objects.
			//
			workoutContainer.LoadFromStorage();
			// Runs after SetupContainers and after the workout cache load; a subclass that leaves
			// either container null would throw here. The loaded workout object is then released
			// only when the container is the file storage manager.
			categoriesContainer.LoadFromStorage();

			(workoutContainer as dravivioWorkoutCacheFileStorageManager)?.ReleaseLoadedObject();
		}

		//dravivioSynchromizationContainer:
		public override dravivioISynchronizable[] SubSyncObjects
		{
			get
			{
				return subSyncObjects;
			}
		}

		
		/// <summary>
		/// Called from the base constructor, so an override runs before the subclass constructor
		/// body and must not rely on subclass fields; it must assign both containers.
		/// </summary>
		protected virtual void SetupContainers()
		{
		}

		public dravivioCategory[] Categories
		{
			get
			{
				// A new array is built on every read, ordered by each category's Order ascending.
				return categoryWorkoutsList
					.Select(crl => crl.Category)
					.OrderBy(c => c.Order)
					.ToArray();
			}
		}

		public dravivioSynchronizableCollection<dravivioWorkout> GetWorkoutsByCategoryId(int id)
		{
			dravivioWorkoutList wl = categoryWorkoutsList.GetByCategoryId(id)?.Workouts;
			// A missing category id gives null after a warning in the log; the callers below check
			// for null before using the list.
			if (wl == null)
			{
				log.Warn("Category id " + id + " not found.");
			}
			return wl;
		}

		public async Task<Passage.dravivioWorkoutPass[]> GetWorkoutPassageList(int workoutId, int limit)
		{
			Passage.dravivioApiOperationWorkoutPasses op = new Passage.dravivioApiOperationWorkoutPasses(user, workoutId, limit);
			await op.Start();

			Passage.dravivioWorkoutPass[] results = op.Result;
			// A failed call and a null result both give an empty array, so callers never get null
			// and no error is thrown.
			if (!op.Success || results == null)
			{
				return new Passage.dravivioWorkoutPass[0];
			}

			return results;
		}

		public async Task<bool> FavouriteOperation(
			dravivioApiOperationFavouriteWorkout.dravivioApiOperationFavouriteWorkoutType type,
			dravivioWorkout workout)
		{
			dravivioWorkout cachedWorkout = workoutCache[workout.Id];
			// A different object under the same id is only logged; the passed object, not the
			// cached one, is the one changed below.
			if (cachedWorkout != null && cachedWorkout != workout)
			{
				log.Error("FavouriteOperation: cached workout not same as param.");
			}

			// If the flag already matches the request (favourite for Add, not favourite for
			// Remove), only the local category is brought in line and true is returned without
			// contacting the server.
			switch (type)
			{
				case dravivioApiOperationFavouriteWorkout.dravivioApiOperationFavouriteWorkoutType.Add:
					if (workout.IsFavourite)
					{
						FavouriteAdd(workout);
						return true;
					}
					break;
				case dravivioApiOperationFavouriteWorkout.dravivioApiOperationFavouriteWorkoutType.Remove:
					if (!workout.IsFavourite)
					{
						FavouriteRemove(workout);
						return true;
					}
					break;
				default:
					// An unknown type throws here, before any request is sent.
					throw new InvalidEnumArgumentException();
			}

			dravivioApiOperationFavouriteWorkout opFavourite = new dravivioApiOperationFavouriteWorkout(user, workout.Id, type);

			await opFavourite.Start();

			bool success = opFavourite.Result;

			// A failed request or a false reply leaves the flag and the category untouched and
			// returns false.
			if (!opFavourite.Success || !success)
			{
				return false;
			}

			// Only after the server confirms is the flag set and category 3 updated.
			switch (type)
			{
				case dravivioApiOperationFavouriteWorkout.dravivioApiOperationFavouriteWorkoutType.Add:
					workout.IsFavourite = true;
					FavouriteAdd(workout);
					break;
				case dravivioApiOperationFavouriteWorkout.dravivioApiOperationFavouriteWorkoutType.Remove:
					workout.IsFavourite = false;
					FavouriteRemove(workout);
					break;
				default:
					throw new InvalidEnumArgumentException();
			}

			return true;
		}

		private void FavouriteAdd(dravivioWorkout workout)
		{
			AddToCategory(3, workout);
		}

		private void FavouriteRemove(dravivioWorkout workout)
		{
			RemoveFromCategory(3, workout);
		}

		/// <summary>
		/// Adds only when no workout with that id is in the category, so a second call changes
		/// nothing; the list is saved only when it changed, and a missing category is skipped
		/// silently.
		/// </summary>
		private void AddToCategory(int categoryId, dravivioWorkout workout)
		{
			dravivioSynchronizableCollection<dravivioWorkout> scwl = GetWorkoutsByCategoryId(categoryId);
			if (scwl == null)
			{
				return;
			}

			var foundWorkout = scwl.GetById(workout.Id);
			if (foundWorkout == null)
			{
				scwl.Add(workout);

				scwl.SaveWithoutSynchronization();
			}
		}

		private void RemoveFromCategory(int categoryId, dravivioWorkout workout)
		{
			dravivioSynchronizableCollection<dravivioWorkout> sowl = GetWorkoutsByCategoryId(categoryId);
			if (sowl == null)
			{
				return;
			}

			// Removes the stored instance found by id, since the passed object may be a different
			// instance with the same id.
			workout = sowl.GetById(workout.Id);
			if (workout != null)
			{
				sowl.Remove(workout);

				sowl.SaveWithoutSynchronization();
			}
		}

		/// <summary>
		/// A cached workout is updated in place from the new data, saved and returned, which keeps
		/// one instance per id, and the category is not touched then. Only an uncached workout is
		/// added to the category, and the given object is returned.
		/// </summary>
		private dravivioWorkout UpdateOrAddToCategory(int categoryId, dravivioWorkout workout)
		{
			dravivioWorkout cachedWorkout = (dravivioWorkout)workoutCache[workout.Id];
			if (cachedWorkout != null)
			{
				cachedWorkout.UpdateFromObject(workout);

				cachedWorkout.SaveWithoutSynchronization();

				return cachedWorkout;
			}

			AddToCategory(categoryId, workout);

			return workout;
		}

		public delegate void dravivioWorkoutManagerAction(dravivioWorkoutManager manager);
		private dravivioWeakEvent<dravivioWorkoutManagerAction> _WorkoutFindFinished;
		public event dravivioWorkoutManagerAction WorkoutFindFinished
		{
			add
			{
				this._WorkoutFindFinished += value;
			}
			remove
			{
				this._WorkoutFindFinished -= value;
			}
		}

		private dravivioWorkout[] findResult;
		/// <summary>
		/// Returns false while a search runs, since opFind stays set until the finish handler
		/// clears it. Clearing findResult first makes FindResult read null until the new search
		/// finishes.
		/// </summary>
		public bool BeginFind(dravivioWorkoutFindRequest request)
		{
			if (opFind != null)
			{
				return false;
			}

			opFind = new dravivioApiOperationWorkoutFind(user, request);
			opFind.onFinish += opFind_onFinish;

			findResult = null;

			// Start is not awaited, so the method returns true at once and the result arrives
			// through opFind_onFinish.
			opFind.Start();//"this" will be kept alive.

			return true;
		}

		/// <summary>
		/// On failure FindResult becomes an empty array rather than null, so listeners can tell a
		/// finished search from a running one. In both paths opFind is cleared before the event is
		/// raised, so a handler can start a new search.
		/// </summary>
		private void opFind_onFinish(dravivioApiOperation op)
		{
			if (!op.Success)
			{
				opFind = null;
				this.findResult = new dravivioWorkout[0];
				CallEvent(_WorkoutFindFinished, this);
				return;
			}

			this.findResult = opFind.Result;
			opFind = null;

			CallEvent(_WorkoutFindFinished, this);
		}

		dravivioApiOperationWorkoutFind opFind = null;
		public dravivioWorkout[] FindResult
		{
			get
			{
				return findResult;
			}
		}

		public async Task<dravivioWorkout> DownloadWorkoutById(int workoutId)
		{
			// The downloaded workout is returned as it is; it is not put in the cache or in any
			// category.
			dravivioApiOperationWorkoutGetDetail opDetail = new dravivioApiOperationWorkoutGetDetail(user, workoutId);
			await opDetail.Start();

			return opDetail.Result;
		}

		/// <summary>
		/// Looks in the cache first, then in the last search results; returns null when neither has
		/// the id or no search has finished yet.
		/// </summary>
		public dravivioWorkout GetWorkoutById(int id)
		{
			dravivioWorkout cachedWorkout = ((dravivioWorkoutCache)workoutCache)[id];
			if (cachedWorkout != null)
			{
				return cachedWorkout;
			}

			dravivioWorkout[] workouts = findResult;
			if ((cachedWorkout = (workouts == null ? null : Enumerable.FirstOrDefault(workouts, w => w.Id == id))) != null)
			{
				return cachedWorkout;
			}

			return null;
		}

		public async Task<dravivioWorkoutImportResult> Import(dravivioWorkoutImportRequest request)
		{
			dravivioApiOperationImportWorkout op = new dravivioApiOperationImportWorkout(user, request);
			await op.Start();

			// The imported workout then goes through category 2, so an already cached copy
			// replaces the returned object in the result.
			op.ThrowExceptionIfError();

			dravivioWorkoutImportResult result = op.Result;

			result.Workout = UpdateOrAddToCategory(2, result.Workout);

			return result;
		}

		public async Task ChangeWorkoutName(dravivioWorkout workout, string name)
		{
			dravivioApiOperationRenameWorkout op = new dravivioApiOperationRenameWorkout(user, workout.Id, name);
			await op.Start();

			// If ThrowExceptionIfError throws, the local name and the saved workout stay
			// unchanged.
			op.ThrowExceptionIfError();

			workout.Name = name;

			workout.SaveWithoutSynchronization();
		}

		public async Task<List<Tp.dravivioTpWodWorkout>> GetTpWodList()
		{
			Tp.dravivioApiOperationTpWodWorkoutList op = new Tp.dravivioApiOperationTpWodWorkoutList(user);
			await op.Start();

			op.ThrowExceptionIfError();

			return op.Result;
		}

		public async Task<dravivioWorkout> ImportTpWod(long id)
		{
			Tp.dravivioApiOperationTpWodWorkoutImport op = new Tp.dravivioApiOperationTpWodWorkoutImport(user, id);
			await op.Start();

			// Imported TP WODs go to category 11, merged into the cached instance if one exists.
			op.ThrowExceptionIfError();

			dravivioWorkout result = op.Result;
			result = UpdateOrAddToCategory(11, result);

			return result;
		}

		public override void Save()
		{
			// The category list is saved on its own before the base save runs.
			categoryWorkoutsList.SaveWithoutSynchronization();

			base.Save();
		}

		public override bool ForceSynchronize()
		{
			// The workout lists of every category are cleared of their last sync timestamp only
			// when the base accepts the forced synchronization; the base's answer is returned.
			if (!base.ForceSynchronize())
			{
				return false;
			}
			else
			{
				foreach (dravivioCategoryWorkouts wl in this.categoryWorkoutsList)
				{
					wl.Workouts.ClearLastSynchronizationTimestamp();
				}

				return true;
			}
		}
	}//class
}//namespace
