/*
 * A notifying collection that is itself a synchronizable and storable node: it can run its own
 * dravivioSynchronizer and also drive any SubSyncObjects a subclass exposes. It raises a single
 * combined SynchronizationFinished once every part it started has ended. Synchronize and
 * ForceSynchronize start the parts and record them in syncRunningItems. Completions from its own
 * synchronizer and from sub-objects all go into subObj_SynchronizationFinished, which removes the
 * finished part and raises the combined event when the list is empty. Saving an added item bubbles
 * up into Save, which resets the timestamp so the collection becomes due.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.User;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;


namespace alroVel.Synchronization
{
	public class dravivioSynchronizableCollection<T> : dravivioCollectionNotificator<T>, dravivioISynchronizable, dravivioIStorable
	{
		#region Events


		public event dravivioStorageAction onSave
		{
			add { _onSave += value; }
			remove { _onSave -= value; }
		}
		private dravivioWeakEvent<dravivioStorageAction> _onSave;
		#endregion Events


		#region Members
		/// <summary>
		/// MinValue means never synchronized; ShouldSynchroizedSelf then sees a huge elapsed time
		/// and returns true.
		/// </summary>
		private DateTime _lastSynchronizationTimestamp = DateTime.MinValue;
		/// <summary>
		/// Null until a subclass creates it in CreateSynchronizer; without it, the collection
		/// cannot synchronize itself.
		/// </summary>
		protected dravivioSynchronizer _synchronizer;
		private bool syncDisabled;
		#endregion Members


		#region Constructors
		public dravivioSynchronizableCollection()
		{
		}

		public dravivioSynchronizableCollection(dravivioUser listOwner)
			: this()
		{
			this.listOwner = listOwner;
		}
		#endregion Constructors
		

		#region Methods
		public override void Add(T item)
		{
			base.Add(item);

			// kvuli tomu bindingu se musi kolekce lecit i kdyz update probehne v podlevlu
			dravivioIStorable addObject = item as dravivioIStorable;
			if (addObject != null)
			{
				// A save on the item makes the whole collection Save, which also clears the
				// collection's synchronization timestamp.
				addObject.onSave += storeObject_onSave;
			}
		}
		public override void Insert(int index, T item)
		{
			base.Insert(index, item);

			dravivioIStorable addObject = item as dravivioIStorable;
			if (addObject != null)
			{
				addObject.onSave += storeObject_onSave;
			}
		}

		public override bool Remove(T item)
		{
			// The handler is detached only when the item was actually removed, mirroring the
			// attach done in Add and Insert.
			if (base.Remove(item))
			{
				dravivioIStorable removeObject = item as dravivioIStorable;
				if (removeObject != null)
				{
					removeObject.onSave -= storeObject_onSave;
				}
				return true;
			}
		
			return false;
		}
		protected virtual void storeObject_onSave(dravivioIStorable storageObject)
		{
			Save();
		}
		#endregion Methods


		#region Properties
		public DateTime LastSynchronizationTimestamp
		{
			get { return _lastSynchronizationTimestamp; }
		}
		public void ClearLastSynchronizationTimestamp()
		{
			_lastSynchronizationTimestamp = DateTime.MinValue;
		}
		public void SetLastSynchronizationTimestamp()
		{
			_lastSynchronizationTimestamp = DateTime.Now;
		}
		protected virtual bool ShouldSynchroizedSelf()
		{
			TimeSpan ts = DateTime.Now.Subtract(LastSynchronizationTimestamp);

			// pre uprave systemoveho datumu
			if (ts.TotalSeconds < 0)
			{
				return true;
			}

			// Example: with the default one-day period, a last sync 25 h ago gives true and one 23
			// h ago gives false.
			return ts > SynchronizationPeriod;
		}
		public bool ShouldBySynchronized
		{
			get
			{
				// root object can require synchronization
				bool result = ShouldSynchroizedSelf();

				// sub object can require synchronizatiion
				if (SubSyncObjects != null)
				{
					foreach (var item in SubSyncObjects)
					{
						if (item != null)
						{
							// Once result is true, the || stops querying the remaining
							// sub-objects.
							result = result || item.ShouldBySynchronized;
						}
					}
				}
				return result;
			}
		}
		public virtual TimeSpan SynchronizationPeriod
		{
			// 86400 seconds is one day; subclasses may override this period.
			get { return TimeSpan.FromSeconds(86400d); }
		}

		public bool SynchronizationRunning
		{
			// Reports false while no synchronizer has been created.
			get { return (_synchronizer != null) && _synchronizer.SynchronizationRunning; }
		}
		public dravivioSynchronizer Synchronizer
		{
			get { return _synchronizer; }
		}
		/// <summary>
		/// Does nothing here, so SynchronizeSelf returns false unless a subclass assigns
		/// _synchronizer.
		/// </summary>
		protected virtual void CreateSynchronizer()
		{
		}

		[XmlIgnore]
		public virtual dravivioUser ListOwner
		{
			get { return listOwner; }
		}

		#endregion Properties
		

		#region Interface dravivioISynchronizable


		/// <summary>
		/// Unlike Synchronize, this ignores both the period and SynchronizationDisabled for the
		/// collection itself, and forces each sub-object too. It returns true when at least one
		/// part started, and only then will SynchronizationFinished fire later.
		/// </summary>
		public bool ForceSynchronize()
		{
			if (_synchronizer != null)
			{
				_synchronizer.PrepeareForceSync();
			}

			// x) Synchronizace nesmi volat zavrny povel, protoze muzou existovat podsynchronizaton objecty
			bool syncRunning = SynchronizeSelf();

			if (SubSyncObjects != null)
			{
				lock (syncRunningItems)
				{
					foreach (var item in SubSyncObjects)
					{
						if ((item != null) && (syncRunningItems.Contains(item) == false))
						{
							// Attached before the sub-object starts, so an immediate completion is
							// not lost; items already in syncRunningItems are skipped, so a
							// repeated call does not subscribe twice.
							item.SynchronizationFinished += subObj_SynchronizationFinished;

							// x) pokud nemuze synchronizovat, nevola se event
							if (item.ForceSynchronize())
							{
								syncRunning = true;
								syncRunningItems.Add(item);
							}
							else
							{
								item.SynchronizationFinished -= subObj_SynchronizationFinished;
							}
						}
					}
				}
			}
			return syncRunning;
		}

		public bool Synchronize()
		{
			bool syncRunning = false;

			// The collection synchronizes itself only when due and not disabled; sub-objects are
			// still asked, and each decides for itself.
			if (ShouldSynchroizedSelf() && (SynchronizationDisabled == false))
			{
				syncRunning = SynchronizeSelf();
			}

			if (SubSyncObjects != null)
			{
				lock (syncRunningItems)
				{
					foreach (var item in SubSyncObjects)
					{
						if ((item != null) && (syncRunningItems.Contains(item) == false))
						{
							item.SynchronizationFinished += subObj_SynchronizationFinished;

							// x) pokud nemuze synchronizovat, nevola se event
							if (item.Synchronize())
							{
								syncRunning = true;
								syncRunningItems.Add(item);
							}
							else
							{
								item.SynchronizationFinished -= subObj_SynchronizationFinished;
							}
						}
					}
				}
			}
			return syncRunning;
		}
		private void CheckRunningSync()
		{
			// Iterates over a copy because items are removed inside the loop; any part no longer
			// running is dropped, so it cannot hold the combined event back.
			dravivioISynchronizable[] itemsToRemove = syncRunningItems.ToArray();

			foreach (var item in itemsToRemove)
			{
				if (item.SynchronizationRunning == false)
				{
					syncRunningItems.Remove(item);
					// The collection never subscribes to its own event, so only sub-objects are
					// detached.
					if (item != this)
					{
						item.SynchronizationFinished -= subObj_SynchronizationFinished;
					}
				}
			}
		}
		private void subObj_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
		{
			// A single failed part makes the combined result false; the flag is reset when that
			// result is reported.
			if (success == false)
			{
				waitError = true;
			}

			lock (syncRunningItems)
			{
				// Senders that are not recorded are ignored, such as a second event from the same
				// part or a part already purged by CheckRunningSync.
				if (syncRunningItems.Contains(syncObject) == false)
				{
					return; // Not safe
				}

				syncRunningItems.Remove(syncObject);
				if (syncObject != this)
				{
					syncObject.SynchronizationFinished -= subObj_SynchronizationFinished;
				}
				CheckRunningSync();

				// Wait for subObjects
				if (syncRunningItems.Count > 0)
				{
					return;
				}

				// Example: A fails, then B succeeds. After A, one item remains and the method
				// returns; after B, the list is empty and false is raised.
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


		public virtual bool SynchronizeSelf()
		{
			// A synchronizer that is already running is not restarted; false means this call
			// started nothing.
			if (SynchronizationRunning)
			{
				return false;
			}

			if (_synchronizer == null)
			{
				CreateSynchronizer();
			}

			if (_synchronizer != null)
			{
				// Handlers are attached before Synchronize so that an immediate completion is
				// seen, and they are removed again if the start fails.
				Synchronizer.SynchronizationFailed += Synchronizer_SynchronizationFailed;
				Synchronizer.SynchronizationSuccess += Synchronizer_SynchronizationSuccess;

				// Holding the lock makes a completion delivered on another thread wait in
				// subObj_SynchronizationFinished until this is recorded as running.
				lock (syncRunningItems)
				{
					if (_synchronizer.Synchronize() == false)
					{
						Synchronizer.SynchronizationFailed -= Synchronizer_SynchronizationFailed;
						Synchronizer.SynchronizationSuccess -= Synchronizer_SynchronizationSuccess;
						return false;
					}

					// Pokud uspeje spusteni
					syncRunningItems.Add(this);
					return true;
				}
			}
			else
			{
				return false;
			}
		}
		private void Synchronizer_SynchronizationSuccess(object sender, EventArgs e)
		{
			// Only success updates the timestamp, so after a failure the collection stays due.
			_lastSynchronizationTimestamp = DateTime.Now;
			if (_synchronizer != null)
			{
				Synchronizer.SynchronizationFailed -= Synchronizer_SynchronizationFailed;
				Synchronizer.SynchronizationSuccess -= Synchronizer_SynchronizationSuccess;
			}
			// The collection's own completion goes into the same aggregation path as its
			// sub-objects, with this as the sender.
			subObj_SynchronizationFinished(this, true);
		}

		private void Synchronizer_SynchronizationFailed(object sender, EventArgs e)
		{
			if (_synchronizer != null)
			{
				Synchronizer.SynchronizationFailed -= Synchronizer_SynchronizationFailed;
				Synchronizer.SynchronizationSuccess -= Synchronizer_SynchronizationSuccess;
			}
			subObj_SynchronizationFinished(this, false);
		}
		#endregion Interface dravivioISynchronizable


		#region Interface dravivioIStorable
		public void Save()
		{
			// Resetting the timestamp to MinValue makes the next Synchronize treat the collection
			// as due.
			_lastSynchronizationTimestamp = DateTime.MinValue;

			CallEvent(_onSave, this);
		}

		public void SaveWithoutSynchronization()
		{
			// Raises onSave without touching the timestamp, so it does not make the collection
			// due.
			CallEvent(_onSave, this);
		}
		#endregion Interface dravivioIStorable


		#region Interface dravivioISynchronizable
		#region Properties
		[XmlIgnore]
		public virtual dravivioISynchronizable[] SubSyncObjects
		{
			// Returns none by default; subclasses return their children, and the loops in this
			// class skip null entries.
			get { return null; }
		}

		[XmlIgnore]
		public bool SynchronizationDisabled
		{
			get { return syncDisabled; }
			set { syncDisabled = value; }
		}
		#endregion Properties

		#region Events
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

		private dravivioWeakEvent<dravivioSynchronizableFinishAction> _SynchronizationFinished;
		#endregion Events
		#endregion Interface dravivioISynchronizable
		

		#region Other stuff
		/// <summary>
		/// Parts of the current run still being awaited, which can include this collection itself;
		/// it is also the lock object for all run bookkeeping.
		/// </summary>
		private List<dravivioISynchronizable> syncRunningItems = new List<dravivioISynchronizable>();
		protected dravivioUser listOwner;

		/// <summary>
		/// Set by any failed part and reset when the combined event is raised.
		/// </summary>
		private bool waitError = false;
		#endregion Other stuff

		#region Serialization
		#region XML
		#region Fingerprint

		/// <summary>
		/// Vytvoreni otisku aktualniho editovaneho stavu instance objektu.
		/// </summary>
		public dravivioEditFingerPrint CreateEditFingerPrint()
		{
			return new dravivioEditFingerPrint(this);
		}

		/// <summary>
		/// Vraci true, if this item state is not same as prevStateFingerPrint!
		/// </summary>
		public bool ShouldBeSaved(dravivioEditFingerPrint prevStateFingerprint)
		{
			// True when the current fingerprint differs from the earlier one.
			return CreateEditFingerPrint().Equals(prevStateFingerprint) == false;
		}
		#endregion Fingerprint

		#endregion XML
		#endregion Serialization


		#region Static Members
		public static dravivioSynchronizableCollection<T> NullToEmpty(dravivioSynchronizableCollection<T> col)
		{
			if (col != null)
			{
				return col;
			}

			// The new collection has no list owner.
			return new dravivioSynchronizableCollection<T>();
		}
		#endregion Static Members


	} // END public class dravivioSynchronizableCollection<T> : dravivioCollectionNotificator<T>, dravivioISynchronizable

} // END namespace
