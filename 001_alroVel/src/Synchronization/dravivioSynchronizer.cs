using System;
using System.Linq;
using alroVel.Synchronization;
using System.Xml.Serialization;

namespace alroVel.Synchronization
{
	/// <summary>
	/// Throttles sync requests. A subclass does the work and reports the outcome through
	/// SynchronizationSucceed or SynchronizationFail.
	/// </summary>
	public abstract class dravivioSynchronizer : dravivioEventRaiser
	{

		#region Member variables
		protected dravivioISynchronizable syncObject;
		protected DateTime lastAttemp = DateTime.MinValue;
		protected DateTime lastSuccess = DateTime.MinValue;
		protected int attemp = 0;
		#endregion
		#region Events declaration
		private dravivioWeakEvent<EventHandler> _SynchronizationSuccess = null;
		private dravivioWeakEvent<EventHandler> _SynchronizationFailed = null;

		#endregion
		#region Initialize
		public dravivioSynchronizer()
		{ }
		/// <summary>
		/// Clears the retry backoff and the post-success cool-down.
		/// </summary>
		public virtual void PrepeareForceSync()
		{
			attemp = 0;
			lastAttemp = lastSuccess = DateTime.MinValue;
		}

		public dravivioSynchronizer(dravivioISynchronizable syncObject)
		{
			this.syncObject = syncObject;
		}
		#endregion
		#region Events Impl
		public event EventHandler SynchronizationSuccess
		{
			add
			{
				_SynchronizationSuccess += value;
			}
			remove
			{
				_SynchronizationSuccess -= value;
			}
		}

		public event EventHandler SynchronizationFailed
		{
			add
			{
				_SynchronizationFailed += value;
			}
			remove
			{
				_SynchronizationFailed -= value;
			}
		}
		#endregion
		#region Init. Synchronization
		/// <summary>
		/// Obejct that is synchronized by the synchronizer
		/// </summary>
		public dravivioISynchronizable ObjectForSynchronization
		{
			get { return syncObject; }
			set
			{
				// Null is rejected and the same object again is ignored. A different object, once
				// one is set, throws.
				if (value == null)
					throw new InvalidOperationException("Cannot setup zero object for synchronization");
				else if(syncObject == value)
					return;
				if (syncObject != null)
					throw new InvalidOperationException("Synchronization object already set");

				syncObject = value;
			}
		}
		#endregion
		#region Perform Synchronization
		/// <summary>
		/// Called for synchronization
		/// </summary>
        public virtual bool Synchronize()
        {
            if(SynchronizationRunning)
                return false;


            // Check there's not too many requests
            // Wait at least 10 seconds after the last success.
            double totalSeconds = DateTime.Now.Subtract(lastSuccess).TotalSeconds;

            // Refuses for 10 seconds after a success. A negative difference, from the clock moving
            // back, does not block.
            if (totalSeconds > 0 && totalSeconds < 10)
            {
				return false;
			}


			// Check there's not too many requests
			if (DateTime.Now >= lastAttemp && DateTime.Now < lastAttemp.AddSeconds(Math.Min(Math.Pow(3, (double)attemp), 60*60*4))){
				// In this "wait" mode all the sync requests are waiting for solution
				return false;
			}

			// Each accepted call raises attemp, so the next one must wait 3^attemp seconds after
			// lastAttemp: 3 s after the first, 9 s after the second, capped at 14400 s from the
			// ninth on.
			attemp++;
			lastAttemp = DateTime.Now;

            return true;
        }

		/// <summary>
		/// Will called before the success and failed callback.
		/// </summary>
		protected virtual void DeallocOperations()
		{
			
		}

		/// <summary>
		/// Called when you need to announce failed synchronization
		/// </summary>
		protected virtual void SynchronizationFail()
		{
			// Do some operations related to dealloc of local info
			// Will called before the success and failed callback.
			DeallocOperations();
			// attemp and lastAttemp are kept, so the backoff keeps growing after failures.
			CallEvent(_SynchronizationFailed, this, null);
			
		}

		/// <summary>
		/// Called when you need to announce successfull synchronization
		/// </summary>
		protected virtual void SynchronizationSucceed() 
		{
			// A success resets the backoff and starts the 10-second cool-down.
			attemp = 0;
			lastAttemp = DateTime.MinValue;
			lastSuccess = DateTime.Now;
			
			// Do some operations related to dealloc of local info
			// Will called before the success and failed callback.
			DeallocOperations();

			// Announce event
			CallEvent(_SynchronizationSuccess, this, null);
		}

		/// <summary>
		/// Forces synchronizer to stop doing it's job
		/// </summary>
		public virtual void StopSynchronization()
		{
			// Resets the backoff but is announced as a failure, so listeners see the sync as
			// failed.
			attemp = 0;
			lastAttemp = DateTime.MinValue;

			// Do some operations related to dealloc of local info
			// Will called before the success and failed callback.
			DeallocOperations();

			// Announce failure
			CallEvent(_SynchronizationFailed, this, null);
		}

		/// <summary>
		/// Return synchronization running state
		/// </summary>
		public virtual bool SynchronizationRunning { get { return false; } }
		#endregion

	}
}
