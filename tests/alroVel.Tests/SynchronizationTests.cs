/*
 * Drives synchronization through a fake synchronizer that answers from a background task after a
 * delay, with a success or failure chosen per item. The manager must synchronize a registered item
 * once and then leave it alone. A container must finish only after both of its items and report a
 * failure from either. A downloaded list is merged into a local one by id.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using alroVel.Synchronization;
using alroVel.Workout;
using Xunit;

namespace alroVel.Tests
{
    public class SynchronizationTests
    {
        /// <summary>Synchronizer of a test object: the server answers on another thread with the given result.</summary>
        private class ServerSynchronizer : dravivioSynchronizer
        {
            private readonly Func<bool> answer;
            private readonly int delay;
            /// <summary>
            /// Set in Synchronize and cleared in DeallocOperations; volatile because it is written
            /// and read on different threads.
            /// </summary>
            private volatile bool running;

            public ServerSynchronizer(dravivioISynchronizable obj, Func<bool> answer, int delay) : base(obj)
            {
                this.answer = answer;
                this.delay = delay;
            }

            /// <summary>
            /// Counts synchronizations that got past the base check, incremented atomically.
            /// </summary>
            public int Calls;

            public override bool SynchronizationRunning => running;

            protected override void DeallocOperations()
            {
                running = false;
            }

            public override bool Synchronize()
            {
                // The base check decides whether a synchronization may start; when it refuses,
                // nothing is counted and no answer is sent.
                if (!base.Synchronize())
                    return false;
                Interlocked.Increment(ref Calls);
                running = true;
                // The answer comes after the delay on a thread-pool thread, so Synchronize returns
                // true before the result is known.
                Task.Run(() =>
                {
                    Thread.Sleep(delay);
                    if (answer()) SynchronizationSucceed(); else SynchronizationFail();
                });
                return true;
            }
        }

        private class SyncedItem : dravivioSynchronizationIdObject
        {
            public Func<bool> Answer = () => true;
            public int Delay = 20;
            public ServerSynchronizer Server => (ServerSynchronizer)_synchronizer;

            /// <summary>
            /// Answer and Delay are read when the synchronizer is built, so they must be set before
            /// that; later changes do not reach it.
            /// </summary>
            protected override void CreateSynchronizer()
            {
                _synchronizer = new ServerSynchronizer(this, Answer, Delay);
            }
        }

        private class SyncedContainer : dravivioSynchronizationContainer
        {
            /// <summary>
            /// The second item answers after 300 ms, so the container has to wait for the slower
            /// item.
            /// </summary>
            public SyncedItem[] Items = { new SyncedItem(), new SyncedItem { Delay = 300 } };
            public override dravivioISynchronizable[] SubSyncObjects => Items;
        }

        [Fact]
        public async Task ManagerSynchronizesRegisteredObjectsOncePerPeriod()
        {
            var item = new SyncedItem { Id = 5 };
            bool? finished = null;
            dravivioSynchronizableFinishAction onFinished = (o, success) => finished = success;
            item.SynchronizationFinished += onFinished;

            var manager = new dravivioSynchronizationManager();
            manager.Add(item);
            manager.StartSynchronization();

            // Polls up to 100 times 50 ms for the first result, then waits 1.2 s more so that a
            // second synchronization in that time would show in Calls.
            for (int i = 0; i < 100 && finished == null; i++)
                await Task.Delay(50);
            await Task.Delay(1200);

            Assert.True(finished);
            Assert.Equal(1, item.Server.Calls);
            Assert.False(item.ShouldBySynchronized);
            Assert.NotEqual(DateTime.MinValue, item.LastSynchronizationTimestamp);
            GC.KeepAlive(onFinished);
            manager.Enabled = false;
        }

        [Fact]
        public async Task ContainerFinishesWhenAllSubObjectsDidAndReportsAFailure()
        {
            var container = new SyncedContainer();
            Assert.True(await container.ForceSynchronizeAsync());

            var failing = new SyncedContainer();
            failing.Items[1].Answer = () => false;
            Assert.False(await failing.ForceSynchronizeAsync());

            // a failed synchronizer waits before it tries again
            Assert.False(failing.Items[1].Synchronize());
            // After the forced and refused calls, no item still reports a running synchronization.
            Assert.True(failing.Items.All(i => !i.SynchronizationRunning));
        }

        [Fact]
        public void ListUpdateMergesServerListIntoLocalOne()
        {
            var local = new dravivioCollectionNotificator<dravivioWorkout>();
            var kept = new dravivioWorkout { Id = 1, Name = "old name" };
            var dropped = new dravivioWorkout { Id = 2, Name = "deleted on server" };
            local.Add(kept);
            local.Add(dropped);
            int added = 0, removed = 0;
            EventHandler onAdded = (s, e) => added++;
            EventHandler onRemoved = (s, e) => removed++;
            local.ItemAdded += onAdded;
            local.ItemRemoved += onRemoved;

            var downloaded = new[] { new dravivioWorkout { Id = 3, Name = "new" }, new dravivioWorkout { Id = 1, Name = "new name" } };
            // Merge by Id: entry 1 is updated in place through UpdateFromObject, entry 3 is added
            // and entry 2, absent from the download, is removed.
            local.Update(downloaded, w => w.Id, (w, d) => w.UpdateFromObject(d));

            Assert.Equal(new[] { 1, 3 }, local.Select(w => w.Id).OrderBy(i => i));
            Assert.Same(kept, local.First(w => w.Id == 1));
            Assert.Equal("new name", kept.Name);
            // Each change raises one event, ItemAdded for id 3 and ItemRemoved for id 2, and the
            // updated entry raises neither.
            Assert.Equal(1, added);
            Assert.Equal(1, removed);
            GC.KeepAlive(onAdded);
            GC.KeepAlive(onRemoved);
        }
    }
}
