#region Using
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using log4net;
using System.Reflection;
#endregion

namespace alroVel.Synchronization
{
	#region dravivioSynchronizationObject

	/// <summary>
	/// Represents base of sync objects
	/// see: cvtsynchronizablesample
	/// </summary>
	public abstract class dravivioSynchronizationObject : dravivioStorableObject, dravivioISynchronizable
	{
		/// <summary>
		/// Sync period defautl value. This chanes last sync datetime.
		/// </summary>
		public const long SYNC_PERIOD_GENERAL = 1 * 24 * 60 * 60;

		#region Member variables
		/// <summary>
		/// Created lazily by CreateSynchronizer on the first SynchronizeSelf call.
		/// </summary>
		protected dravivioSynchronizer _synchronizer;
		private DateTime _lastSynchronizationTimestamp = DateTime.MinValue;
		/// <summary>
		/// long.MinValue means no update timestamp. UpdateTimestampSpecified and MarkToUpdate both
		/// depend on it.
		/// </summary>
		private long _updateTimestamp = long.MinValue;
		private bool syncDisabled = false;

		private static ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
		#endregion
		#region Initialize

		protected dravivioSynchronizationObject()
		{
		}
		#endregion
		#region Events

		/// <summary>
		/// Weak event target implementation.
		/// </summary>
		protected dravivioWeakEvent<dravivioSynchronizableFinishAction> _SynchronizationFinished = null;

		/// <summary>
		/// Event occured after synchronization operations are all finished for the self / sub obj
		/// </summary>
		public event dravivioSynchronizableFinishAction SynchronizationFinished
		{
			add
			{
				_SynchronizationFinished += value;
			}
			remove
			{
				_SynchronizationFinished -= value;
			}
		}

		#endregion
		#region Timestamp & Sync control

		/// <summary>
		/// Creates the synchronizer for the private _synchronizer variable
		/// Override this fn. when we need to create custom syncer.
		/// When the synchronizer is not defined before, it's called during the first Synchronizer request.
		/// call SetNotSynchronized bevor to recreate the synchronizer
		/// </summary>
		protected virtual void CreateSynchronizer()
		{
		}

		/// <summary>
		/// Synchronize timestamp
		/// </summary>
		[XmlIgnore]
		public DateTime LastSynchronizationTimestamp
		{
			get { return _lastSynchronizationTimestamp; }
		}

		/// <summary>
		/// stamp of update from w
		/// </summary>
		public long UpdateTimestamp
		{
			get { return _updateTimestamp; }
			set { _updateTimestamp = value; }
		}

		/// <summary>
		/// true if timestamp is set
		/// </summary>
		[XmlIgnore]
		public bool UpdateTimestampSpecified
		{
			get { return !(_updateTimestamp == long.MinValue); }
		}

		/// <summary>
		/// Will reset the last sync stamp. Usefull when we discard the sync change and want to call sync on that object again.
		/// </summary>
		public void ClearLastSynchronizationTimestamp()
		{
			_lastSynchronizationTimestamp = DateTime.MinValue;
		}

		/// <summary>
		/// Sets the last syncrhonization timestamp to DateTime.Now
		/// </summary>
		public void SetLastSynchronizationTimestamp()
		{
			_lastSynchronizationTimestamp = DateTime.Now;
		}

		/// <summary>
		/// Returns wether the object should be syncrhonized or not
		/// </summary>
		/// <returns></returns>
		protected virtual bool ShouldSynchronizeSelf()
		{
			// If the clock was set back before the last sync, the difference is negative and
			// forces a sync.
			TimeSpan sinceLastSync = DateTime.Now.Subtract(LastSynchronizationTimestamp);

			// Don't allow manipulation of system time - bug #663
			if (sinceLastSync < TimeSpan.Zero)
			{
				// System time changed...need to sync spontaneously
				return true;
			}

			// Is bigger
			return sinceLastSync > SynchronizationPeriod;
		}

		/// <summary>
		/// Returns wether the object should be syncrhonized or not
		/// </summary>
		/// <returns></returns>
		[XmlIgnore]
		public bool ShouldBySynchronized
		{
			get
			{
				// True if this object or any non-null sub object needs a sync. Each sub object is
				// checked through its own ShouldBySynchronized. Once ssync is true, later sub
				// objects are not evaluated.
				bool ssync = ShouldSynchronizeSelf();
				if (SubSyncObjects != null)
					foreach (dravivioISynchronizable sync in this.SubSyncObjects)
						if (sync != null)
							ssync = ssync || sync.ShouldBySynchronized;

				return ssync;
			}
		}

		/// <summary>
		/// Gives the minimum period for syncrhonization in seconds
		/// </summary>
		[XmlIgnore]
		public virtual TimeSpan SynchronizationPeriod
		{
			get { return TimeSpan.FromSeconds(SYNC_PERIOD_GENERAL); }
		}
		#endregion
		#region Update

		/// <summary>
		/// Allows to specify concrete update operation for the specified class and updates local self variables like timestamps ...
		/// Does call cvtupdatehelper, but you can override the implementation.
		/// Sould be always called when overriding !!!
		/// Impemtation search for the cvtsynchvariableattrite for all memver and do update operations.
		/// Find the implementaion that call this fn. with the object object()
		/// call chanebyuser to clear the not sunc mark
		/// </summary>
		public virtual void UpdateFromObject(dravivioSynchronizationObject obj)
		{
			// Get info from mark
			dravivioUpdateHelper.UpdateFromObject(this, obj);

		}
		#endregion
		#region Synchronization

		/// <summary>
		/// protected impl. of synchronizationrunning
		/// </summary>
		public virtual bool SynchronizationRunning
		{
			get
			{
				if (_synchronizer == null)
					return false;

				return _synchronizer.SynchronizationRunning;

			}
		}

		/// <summary>
		/// mark the obj to be update in the future. used when update to the current value like set password
		/// </summary>
		public void MarkToUpdate()
		{
			// Makes UpdateTimestampSpecified false.
			UpdateTimestamp = long.MinValue;
		}

		/// <summary>
		/// Does the sunc. of the server and local variables
		/// create the synchronizer when it s not exsites
		/// </summary>
		public bool Synchronize()
		{
			// Returns true if this object or any sub object started a sync.
			bool runsync = false;

			// Run self sync

			if (ShouldSynchronizeSelf() && !this.SynchronizationDisabled)
				runsync = SynchronizeSelf();

			//Run subitem sync - give all sub. items the chanse to self process

			if (SubSyncObjects != null)
			{

				// Sub objects already in syncRunningItems are skipped, so a running one is not
				// started twice. The finish handler is attached before the call and detached again
				// if the call starts nothing.
				lock (syncRunningItems)
				{
					foreach (dravivioISynchronizable ss in SubSyncObjects)
					{

						if (ss != null && !syncRunningItems.Contains(ss))
						{
							ss.SynchronizationFinished += new dravivioSynchronizableFinishAction(subObj_SynchronizationFinished);
							if (ss.Synchronize())
							{
								runsync = true;
								syncRunningItems.Add(ss);
							}
							else
								ss.SynchronizationFinished -= new dravivioSynchronizableFinishAction(subObj_SynchronizationFinished);
						}
					}

				}

			}

			return runsync;
		}

		/// <summary>
		/// Base concrete impl,. for the making sync
		/// Attemps to synchronizatio when the sync. is not running
		/// </summary>
		/// <returns></returns>
		protected virtual bool SynchronizeSelf()
		{
			// Returns false when a sync is already running, there is no synchronizer, or the
			// synchronizer refuses. Returns true only after this object has been added to
			// syncRunningItems.
			if (SynchronizationRunning)
				return false;

			if (_synchronizer == null)
				CreateSynchronizer();

			if (_synchronizer != null)
			{
				// Handlers are attached before starting and removed on refusal, so they do not
				// pile up across calls.
				Synchronizer.SynchronizationFailed += new EventHandler(Synchronizer_SynchronizationFailed);
				Synchronizer.SynchronizationSuccess += new EventHandler(Synchronizer_SynchronizationSuccess);

				lock (syncRunningItems)
				{
					if (!_synchronizer.Synchronize())
					{
						Synchronizer.SynchronizationFailed -= new EventHandler(Synchronizer_SynchronizationFailed);
						Synchronizer.SynchronizationSuccess -= new EventHandler(Synchronizer_SynchronizationSuccess);
						return false;
					}
					else
					syncRunningItems.Add(this);
				}


				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// force syncronisation for the current item and it's sub_items.
		/// usualy just after the succes registration
		/// <returns>if basic object was synchronized</returns>

		/// </summary>

		public virtual bool ForceSynchronize()
		{
			// Clears the synchronizer's backoff so the throttle does not refuse.
			// ShouldSynchronizeSelf and SynchronizationDisabled are not consulted here, and sub
			// objects are forced as well.
			if (_synchronizer != null)
			_synchronizer.PrepeareForceSync();

			bool runsync = SynchronizeSelf();

			//Run subitem sync - give all sub. items the chanse to self process

			if (SubSyncObjects != null)
			{

				lock (syncRunningItems)
				{
					foreach (dravivioISynchronizable ss in SubSyncObjects)
					{

						if (ss != null && !syncRunningItems.Contains(ss))
						{
							ss.SynchronizationFinished += new dravivioSynchronizableFinishAction(subObj_SynchronizationFinished);
							if (ss.ForceSynchronize())
							{
								runsync = true;
								syncRunningItems.Add(ss);
							}
							else
								ss.SynchronizationFinished -= new dravivioSynchronizableFinishAction(subObj_SynchronizationFinished);
						}
					}

				}

			}

			return runsync;
		}

		/// <summary>
		/// Drops every tracked item that is no longer running. The finish handler is detached only
		/// from sub objects, because this object reports through its synchronizer's events.
		/// </summary>
		void CheckRunningSync()
		{
			// Check finished subitems
			foreach (dravivioISynchronizable ss in syncRunningItems.ToArray())
				if (!ss.SynchronizationRunning)
				{
					syncRunningItems.Remove(ss);
					if (ss != this)
					ss.SynchronizationFinished -= new dravivioSynchronizableFinishAction(subObj_SynchronizationFinished);
				}
		}

		/// <summary>
		/// Remembers any failure until every tracked item has finished. It is then reported once
		/// and cleared.
		/// </summary>
		bool waitError = false;

		void subObj_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
		{
			if (!success)
				waitError = true;

			log.Debug("Sync object finished class:" + syncObject.ToString() + " result:" + success);

			lock (syncRunningItems)
			{
				// Finishes from items that are not tracked are ignored.
				if (!syncRunningItems.Contains(syncObject))
					return;

				// Remove from the object
				syncRunningItems.Remove(syncObject);
				if (syncObject != this)
				syncObject.SynchronizationFinished -= new dravivioSynchronizableFinishAction(subObj_SynchronizationFinished);
				// Check unfininhed objects
				CheckRunningSync();

				// If we have more sync running wait
				if (syncRunningItems.Count > 0)
					return;

				// The aggregated event fires only once syncRunningItems is empty. It reports false
				// if any item failed.
				if (waitError)
				{
                    waitError = false;
					CallEvent(_SynchronizationFinished, this, false);
				}
				else
				{ 
             
					CallEvent(_SynchronizationFinished, this, true); 
                }	
            }
		}

		void Synchronizer_SynchronizationSuccess(object sender, EventArgs e)
		{
			// Restarts the SynchronizationPeriod countdown.
			_lastSynchronizationTimestamp = DateTime.Now;

			if (_synchronizer != null)
			{
				// Both handlers are detached, so the next SynchronizeSelf attaches exactly one
				// pair.
				Synchronizer.SynchronizationFailed -= new EventHandler(Synchronizer_SynchronizationFailed);
				Synchronizer.SynchronizationSuccess -= new EventHandler(Synchronizer_SynchronizationSuccess);
			}
			subObj_SynchronizationFinished(this, true);
		}

		void Synchronizer_SynchronizationFailed(object sender, EventArgs e)
		{
			if (_synchronizer != null)
			{
				Synchronizer.SynchronizationFailed -= new EventHandler(Synchronizer_SynchronizationFailed);
				Synchronizer.SynchronizationSuccess -= new EventHandler(Synchronizer_SynchronizationSuccess);
			}
			subObj_SynchronizationFinished(this, false);
		}

		/// <summary>
		/// Gets the current synchronizers for the special field.
		/// </summary>
		public dravivioSynchronizer Synchronizer { get { return _synchronizer; } }

		/// <summary>
		/// Saves the objectr and synhronizes it. It does set update timestamp also.
		/// See SaveWithoutSynchronization for saving without sync.
		/// </summary>
		override public void Save()
		{
			// Clearing the last sync time makes ShouldSynchronizeSelf return true. The update
			// stamp always increases: if the current time gives 1000 and the stored stamp is
			// already 1000, it becomes 1001.
			ClearLastSynchronizationTimestamp();
			long newStamp = DateTimeHelper.ToUnixTimestamp(DateTime.Now);
			if (_updateTimestamp >= newStamp)
				_updateTimestamp++;
			else
				_updateTimestamp = newStamp;

			SaveWithoutSynchronization();
		}

		/// <summary>
		/// Does store the current object to the repository, without sync tiemstamps.
		/// </summary>
		public virtual void SaveWithoutSynchronization()
		{
			base.Save();
		}
		#endregion
		#region SubSync object

		/// <summary>
		///  returns array of subelemenst that need to be synchronized also with this object
		/// </summary>
		[XmlIgnore]
		public virtual dravivioISynchronizable[] SubSyncObjects
		{
			// The default has no sub objects. Null skips sub-object syncing.
			get { return null; }
		}
		#endregion
		#region Running synchronizated items
		/// <summary>
		/// list of items that need to be syncronized before finishing the syncrhonization of the this obj.
		/// </summary>
		List<dravivioISynchronizable> syncRunningItems = new List<dravivioISynchronizable>();
		#endregion
		#region Sync. Disable

		[XmlIgnore]
		public bool SynchronizationDisabled
		{

			// Blocks only the self sync in Synchronize. ForceSynchronize and sub objects ignore
			// it.
			get { return syncDisabled; }
			set { syncDisabled = value; }

		}
		#endregion

	}
	#endregion
}
