/*
 * A collection of trainer types that resynchronizes every seven days through its own synchronizer.
 * It merges incoming entries keyed by Id, handing each match to dravivioTrainerType.Update.
 */
using alroVel.Collections;
using alroVel.Synchronization;
using System;
using System.Collections.Generic;

namespace alroVel.Device.Trainer
{
    public class dravivioTrainerTypeList : dravivioSynchronizableCollection<dravivioTrainerType>
    {
        public override TimeSpan SynchronizationPeriod { get { return SYNC_PERIOD; } }
        static readonly TimeSpan SYNC_PERIOD = TimeSpan.FromDays(7);

        public dravivioTrainerTypeList()
        {
        }

        protected override void CreateSynchronizer()
        {
            _synchronizer = new dravivioTrainerTypeListSynchronizer(this);
        }

        public void Update(IEnumerable<dravivioTrainerType> other)
        {
            this.Update(other, t=> t.Id, (t, d) => t.Update(d));
        }
    }
}
