/*
 * Holds a list of synchronizable objects and, once started, polls them on one background thread.
 * Each pass locks the manager, copies the list, and calls Synchronize on every non-null entry
 * while Enabled is true. It then sleeps 500 ms. Dispose clears the thread reference, which ends
 * the loop after its current pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using alroVel.Synchronization;
using System.Xml.Serialization;

namespace alroVel.Synchronization
{
	public class dravivioSynchronizationManager : List<dravivioISynchronizable>,IDisposable
    {
        Thread thController = null;

        bool _isEnabled = true;

       

        public dravivioSynchronizationManager()
        {
        
		}

		public void Dispose()
		{
			if (thController != null)
				thController = null;
		}


        public bool Enabled
        {
            get { return _isEnabled; }

            set { _isEnabled = value; }
        
        }


        /// <summary>
        /// The central part of the frame. Does check the dravivioSyncronizableObjects and does call their syncronisations
        /// 
        /// </summary>
        public void StartSynchronization()
        {
            // A second call while a thread reference exists returns without starting another
            // thread.
            if (thController != null)
                return;

            thController = new Thread(() =>
            {
                while (thController != null)
                {
                    //synchronization for all the objects done on this thread

                    lock (this)
                    {
                        // When disabled, the calls are skipped but the thread still wakes every
                        // 500 ms.
                        if (_isEnabled)
                            foreach (dravivioISynchronizable s in this.ToArray())
                                if (s != null)
                                    s.Synchronize();
                    }


                    Thread.Sleep(500);

                }
            }
                );

            thController.IsBackground = true;
            thController.Start();

        }
    }
}
