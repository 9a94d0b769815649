/*
 * Collection of split results for one route with a one-hour synchronization period. It takes its
 * API user from the route's owner and hands the fetch to dravivioRouteSplitResultListSynchronizer.
 */
using alroVel.Synchronization;
using alroVel.User;

using System;

namespace alroVel.Route.SplitResult
{
    public class dravivioRouteSplitResultList : dravivioSynchronizableCollection<dravivioRouteSplitResult>
    {
        public override TimeSpan SynchronizationPeriod { get; } = TimeSpan.FromHours(1);

        public dravivioRouteSplitResultList(dravivioRoute route)
        {
            // A route is required because both ListOwner and the synchronizer read through it.
            Preconditions.CheckNotNull(route, nameof(route));
            this.Route = route;
        }

        public override dravivioUser ListOwner
        {
            get
            {
                return this.Route.Owner;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public dravivioRoute Route { get; private set; }

        protected override void CreateSynchronizer()
        {
            // Creates the synchronizer once; later calls keep the existing instance.
            if (_synchronizer == null)
            {
                _synchronizer = new dravivioRouteSplitResultListSynchronizer(this);
            }
        }

        protected override bool ShouldSynchroizedSelf()
        {
            return base.ShouldSynchroizedSelf();
        }
    }
}
