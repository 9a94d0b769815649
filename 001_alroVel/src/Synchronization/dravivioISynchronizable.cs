using log4net;
using Newtonsoft.Json;
using System;

namespace alroVel.Synchronization
{
    /// <summary>
    /// Interface for a object which supports synchronization
    /// </summary>
    public interface dravivioISynchronizable : dravivioIStorable
    {
        /// <summary>
        /// Event raised when synchronize finish
        /// </summary>
        event dravivioSynchronizableFinishAction SynchronizationFinished;

        /// <summary>
        /// Timestamp of last synchronization 
        /// </summary>
        DateTime LastSynchronizationTimestamp 
        {
            // The interface gives no setter. SetLastSynchronizationTimestamp and
            // ClearLastSynchronizationTimestamp are its ways to change this value.
            get;
        }

        /// <summary>
        /// Whether it should be synchronized, the logic depends on class
        /// </summary>
        bool ShouldBySynchronized
        {
            get;
        }

        /// <summary>
        /// The minmum interval of synchronization
        /// </summary>
        TimeSpan SynchronizationPeriod
        {
            get;
        }



        /// <summary>
        /// Whether the syncrhonization process is running
        /// </summary>
        bool SynchronizationRunning
        {
            get;
        }
        /// <summary>
        /// Synchronizer to call. If null, Network Condition is bad.
        /// </summary>
        dravivioSynchronizer Synchronizer
        {
            get;
        }

        /// <summary>
        /// start synchronization, if Synchronization period expires
        /// </summary>
        /// <returns>False if rejected, otherwise true</returns>
        bool Synchronize();
        bool ForceSynchronize();


        /// <summary>
        /// Save without synchronization
        /// </summary>
        void SaveWithoutSynchronization();

        /// <summary>
        /// Whether to disable the synchronization, if true.
        /// </summary>
        bool SynchronizationDisabled
        {
            get;
            set;
        }

        /// <summary>
        /// mark the child object for a result of 
        /// </summary>
        dravivioISynchronizable[] SubSyncObjects
        {
            // Each child is itself synchronizable, so these objects can nest to any depth.
            get;
        }
        void ClearLastSynchronizationTimestamp();

        /// <summary>
        /// Update last synchronization timestamp and update the _user.csv.gz firm
        /// </summary>
        void SetLastSynchronizationTimestamp();

    }

    /// <summary>
    /// Raised through SynchronizationFinished. The object itself is passed, so one handler can
    /// serve many objects and use success to tell how each run ended.
    /// </summary>
    public delegate void dravivioSynchronizableFinishAction(dravivioISynchronizable syncObject, bool success);
}
