/*
 * Abstract synchronizable node with no synchronizer of its own: it only passes Synchronize and
 * ForceSynchronize on to the SubSyncObjects a subclass supplies. It raises a single
 * SynchronizationFinished once every sub-object it started has finished. Its own timestamp is
 * fixed at MinValue and its period at MaxValue, so whether it is due or running depends entirely
 * on its sub-objects. Started sub-objects are recorded in syncRunningItems under that list's lock
 * and removed as their finish events arrive, and one failure turns the combined result into false.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace alroVel.Synchronization
{
	public abstract class dravivioSynchronizationContainer : dravivioEventRaiser, dravivioISynchronizable, dravivioIStorable
	{
		#region Interface dravivioISynchronizable


		public DateTime LastSynchronizationTimestamp
		{
			// Fixed at MinValue; clearing does nothing because there is no stored value.
			get { return DateTime.MinValue; }
		}
		public void ClearLastSynchronizationTimestamp()
		{
		}
		public void SetLastSynchronizationTimestamp()
		{
			// Throws rather than ignoring the call, because a container holds no timestamp.
			throw new InvalidOperationException("container cannot SetLastSynchronizationTimestamp");
		}

		public bool ShouldBySynchronized
		{
			get
			{
				// With no sub-objects, or only null ones, the container is never due.
				bool result = false;

				// sub object can require synchronizatiion
				if (SubSyncObjects != null)
				{
					foreach (var item in SubSyncObjects)
					{
						if (item != null)
						{
							result = result || item.ShouldBySynchronized;
						}
					}
				}
				return result;
			}
		}
		public TimeSpan SynchronizationPeriod
		{
			// MaxValue, so the passing of time never makes the container due.
			get { return TimeSpan.MaxValue; }
		}


		public bool SynchronizationRunning
		{
			// True while at least one non-null sub-object reports a running synchronization.
			get { return (SubSyncObjects != null) && (SubSyncObjects.Count(obj => (obj != null) && obj.SynchronizationRunning) > 0); }
		}

		public dravivioSynchronizer Synchronizer
		{
			get { return null; }
		}

		public bool Synchronize()
		{
			bool syncRunning = false;

			if (SubSyncObjects != null)
			{
				lock (syncRunningItems)
				{
					foreach (var item in SubSyncObjects)
					{
						if ((item != null) && (syncRunningItems.Contains(item) == false))
						{
							// Attached before the call, so an immediate finish is caught;
							// sub-objects already in the list are skipped.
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
			// True only when some sub-object started, which is the only case in which
			// SynchronizationFinished is raised later.
			return syncRunning;
		}

		public virtual bool ForceSynchronize()
		{
			bool syncRunning = false;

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
		private void CheckRunningSync()
		{
			// A copy is taken because the loop removes from the list; parts no longer running are
			// dropped so they cannot hold the combined event back.
			dravivioISynchronizable[] itemsToRemove = syncRunningItems.ToArray();

			foreach (var item in itemsToRemove)
			{
				if (item.SynchronizationRunning == false)
				{
					syncRunningItems.Remove(item);
					if (item != this)
					{
						item.SynchronizationFinished -= subObj_SynchronizationFinished;
					}
				}
			}
		}
		private void subObj_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
		{
			if (success == false)
			{
				waitError = true;
			}

			lock (syncRunningItems)
			{
				// Senders that are not recorded, such as a repeated event or a part already
				// purged, are ignored.
				if (syncRunningItems.Contains(syncObject) == false)
				{
					return; // Not safe
				}

				syncRunningItems.Remove(syncObject);
				// Detached unconditionally, because only sub-objects are ever added to this list.
				syncObject.SynchronizationFinished -= subObj_SynchronizationFinished;
				CheckRunningSync();

				// Wait for subObjects
				if (syncRunningItems.Count > 0)
				{
					return;
				}

				// Example: with three sub-objects where one failed, the event fires once, after
				// the last one finishes, with false.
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

		public void SaveWithoutSynchronization()
		{
			// Forwards to the virtual Save, which raises onSave.
			Save();
		}
		public bool SynchronizationDisabled
		{
			// Always reports false, and the setter discards the value.
			get { return false; }
			set { }
		}
		#endregion Interface dravivioISynchronizable


		#region Interface dravivioIStorable

		public virtual dravivioISynchronizable[] SubSyncObjects
		{
			get { return null; }
		}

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

		public event dravivioStorageAction onSave
		{
			add { _onSave += value; }
			remove { _onSave -= value; }
		}
		private dravivioWeakEvent<dravivioStorageAction> _onSave;
		#endregion Interface dravivioIStorable
		#region Interface dravivioIStorableImplementation
		public virtual void Save()
		{
			CallEvent(_onSave, this);
		}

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
			return CreateEditFingerPrint().Equals(prevStateFingerprint) == false;
		}
		#endregion Fingerprint

		#endregion XML
		#endregion Serialization
		#endregion Interface dravivioIStorableImplementation

		/// <summary>
		/// Sub-objects of the current run that are still awaited; the list also serves as the lock
		/// for this bookkeeping.
		/// </summary>
		private List<dravivioISynchronizable> syncRunningItems = new List<dravivioISynchronizable>();

		private bool waitError = false;

	} // END public abstract class dravivioSynchronizationContainer : dravivioEventRaiser, dravivioISynchronizable, dravivioIStorable

} // END namespace
