using System;
using System.Runtime.CompilerServices;


namespace alroVel.Synchronization
{
	/// <summary>
	/// In the shown implementations, a true result from Synchronize or ForceSynchronize means a run
	/// started and SynchronizationFinished will follow. A false result means no event will come for
	/// that call.
	/// </summary>
	public interface dravivioISynchronizable
	{
		DateTime LastSynchronizationTimestamp { get; }
		void ClearLastSynchronizationTimestamp();
		bool ShouldBySynchronized { get; }
		/// <summary>
		///		Returns period after which item is to be synchronized.
		///		Note: object have to set SynchronizationPeriod = TimeSpan.MaxValue in case synchronization
		///			should be controled by another way then time based.
		/// </summary>
		TimeSpan SynchronizationPeriod { get; } 
		bool SynchronizationRunning { get; }

		dravivioSynchronizer Synchronizer { get; }

		/// <summary>
		/// Calls Synchronize only for object with ShouldBySynchronized = true
		/// </summary>
		bool Synchronize();
		/// <summary>
		/// Calls Synchronize immediately, without regard of ShouldBySynchronized. 
		/// </summary>
		bool ForceSynchronize();

		void SaveWithoutSynchronization();
		/// <summary>
		/// In the collection this blocks only the periodic self sync. ForceSynchronize and sub
		/// objects still run.
		/// </summary>
		bool SynchronizationDisabled { get; set; }

		/// <summary>
		///		Returns sub-objects that are also conected to this and should also be synchronized at the same time.
		/// </summary>
		dravivioISynchronizable[] SubSyncObjects { get; }

		/// <summary>
		///		Resolves total success of synchronization. Request for sync and all subObjects is responded. (success or fail)
		/// </summary>
		event dravivioSynchronizableFinishAction SynchronizationFinished;
	}

} // END namespace
