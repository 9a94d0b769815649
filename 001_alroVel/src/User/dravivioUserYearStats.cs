/*
 * Synchronizable yearly totals for a user: work, distance and ascent. They are refreshed by
 * dravivioUserYearStatsSynchronizer with a 7200-second period. Setters go through the base Set
 * helper and also announce the derived display properties. The parameterless constructor leaves
 * Owner null.
 */
using System;
using alroVel.Synchronization;

namespace alroVel.User
{
    public class dravivioUserYearStats : dravivioSynchronizationObject
    {
        public dravivioUserYearStats() { }
        public dravivioUserYearStats(dravivioUser owner)
        {
            _owner = owner;
        }

        long _work;
        float _distance;
        float _ascent;
        dravivioUser _owner;


        public dravivioUser Owner
        {
            get
            {
                return _owner;
            }
        }

        public long Work
        {
            get
            {
                return _work;
            }
            set
            {
                Set(ref this._work, value);
                // Also raises a change for WorkKj, so anything bound to that name refreshes when
                // Work changes.
                OnPropertyChanged("WorkKj");
            }
        }
        public float Distance
        {
            get
            {
                return _distance;
            }
            set
            {
                Set(ref _distance, value);
                // DistanceKm is derived from Distance, so its change is raised alongside.
                OnPropertyChanged(() => DistanceKm);
            }
        }
        public float DistanceKm
        {
            get
            {
                // Divides the stored distance by 1000, e.g. 42195 gives 42.195.
                return _distance / 1000;
            }
        }
        public float Ascent
        {
            get
            {
                return _ascent;
            }
            set
            {
                Set(ref _ascent, value);
            }
        }
        public override string ToString()
        {
            // The type name fills placeholder 0, which the format does not print, so output reads
            // like Work=1200,Distance=35000,Ascent=400.
            return string.Format("Work={1},Distance={2},Ascent={3}",
                GetType().Name, Work, Distance, Ascent);
        }
        public override TimeSpan SynchronizationPeriod
        {
            get
            {
                return TimeSpan.FromSeconds(7200);
            }
        }
        protected override void CreateSynchronizer()
        {
            // Creates a new synchronizer on each call.
            _synchronizer = new dravivioUserYearStatsSynchronizer(this);
        }
    }
}
