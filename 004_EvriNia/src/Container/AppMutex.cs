/*
 * Wraps a named system mutex so the code can tell whether one with the same name already exists.
 * ChechAndCreate creates the mutex and asks for ownership; Dispose releases it only when this
 * instance created it.
 */
using System;
using System.Threading;

namespace EvriNia.Container
{
    public class AppMutex : IDisposable
    {
        public const int ERROR_SINGLE_INSTANCE_APP = 1152;
        private string name;
        private Mutex mutex;
        private bool mutexCreated;

        public AppMutex(string name)
        {
            this.name = name;
        }

        public bool MutexCreated
        {
            get
            {
                return mutexCreated;
            }
        }

        public bool ChechAndCreate()
        {
            // With initiallyOwned set to true, the calling thread owns the mutex only when
            // mutexCreated comes back true. When it is false, a mutex with this name already
            // existed and ownership is not taken.
            mutex = new Mutex(true, name, out mutexCreated);
            if (mutexCreated)
            {
                GC.KeepAlive(mutex);
            }
            return mutexCreated;
        }

        public void Dispose()
        {
            // ReleaseMutex has to run on the thread that called ChechAndCreate, because only the
            // owning thread may release a mutex.
            if (mutex != null && mutexCreated)
            {
                mutex.ReleaseMutex();
                mutex.Dispose();
            }
        }
    }
}
