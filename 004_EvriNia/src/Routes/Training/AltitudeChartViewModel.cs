/*
 * Tracks the members shown on an altitude chart and raises MemberDistanceChanged on the UI thread
 * when a member joins, leaves or reports a wheel-rotation value. The training constructor adds the
 * local user and the existing members, then follows the training's MemberAdded and MemberRemoved
 * events. AddMember skips members already present and subscribes to ValueChanged, while
 * RemoveMember unsubscribes and sends a removal event. GetAltitudeBounds widens a flat profile to
 * at least AltitudeMinRange of altitude.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Training.Profile;
using Caliburn.Micro;

namespace EvriNia.Routes.Training
{
    public class MemberDistanceChangedEventArgs : EventArgs
    {
        public dravivioITrainingProfileMember Member { get; private set; }
        /// <summary>
        /// When true, the member has left and is not just reporting a new position.
        /// </summary>
        public bool Removed { get; private set; }

        public MemberDistanceChangedEventArgs(dravivioITrainingProfileMember member, bool removed = false)
        {
            this.Member = member;
            this.Removed = removed;
        }
    }

    public class AltitudeChartViewModel : AltitudeChartBaseViewModel
    {
        #region Events

        public event EventHandler<MemberDistanceChangedEventArgs> MemberDistanceChanged;

        #endregion

        #region Private Fields

        const double AltitudeMinRange = 500.0;
        alroVel.Training.Profile.dravivioITrainingProfileMember _localUser;
        List<dravivioITrainingProfileMember> _members = new List<dravivioITrainingProfileMember>();

        #endregion Private Fields

        #region Constructor

        /// <summary>
        /// This overload has no members, no local user, no route name and no event subscriptions.
        /// </summary>
        public AltitudeChartViewModel(IList<alroVel.Route.RoutePoint.dravivioRouteGeometryPoint> points)
            : base(points)
        { }

        public AltitudeChartViewModel(alroVel.Training.Profile.dravivioTrainingProfile training, dravivioITrainingProfileMember localUser)
            : base(training.Route)
        {
            // The local user is added first, so if training.Members also contains it, the
            // duplicate check in AddMember skips it.
            LocalUser = localUser;
            AddMemebers(training.Members);

            RouteName = training.Route.OverView.Name;

            training.MemberAdded += AddMember;
            training.MemberRemoved += RemoveMember;
        }

        #endregion Constructor

        #region Public Properties

        public string RouteName { get; set; }

        public dravivioITrainingProfileMember LocalUser
        {
            get { return _localUser; }
            set
            {
                // Replacing the local user removes the previous one, which unsubscribes it and
                // raises a removal event for it.
                if (_localUser != null)
                    RemoveMember(_localUser);

                _localUser = value;

                if (_localUser != null)
                    AddMember(_localUser);

                NotifyOfPropertyChange ("LocalUser");
            }
        }

        public IList<dravivioITrainingProfileMember> Members
        {
            get { return _members; }
            set
            {
                // Each old member is removed one at a time, so each one gets a removal event and
                // loses its ValueChanged handler.
                ClearMembers();
                if (value != null)
                    foreach (var m in value) AddMember(m);

                NotifyOfPropertyChange ("Members");
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Example: base bounds of 100 to 300 give a diff of 200, so Min becomes 100 - 150 = -50
        /// and Max becomes 450, centred on 200. A diff of 500 or more is left unchanged.
        /// </summary>
        public override MinMax<double> GetAltitudeBounds()
        {
            var bounds = base.GetAltitudeBounds();
            var diff = bounds.Max - bounds.Min;

            if (diff < AltitudeMinRange)
            {
                bounds.Min -= (AltitudeMinRange - diff) / 2.0;
                bounds.Max = bounds.Min + AltitudeMinRange;
            }

            return bounds;
        }

        #endregion Public Methods

        #region Private Methods

        void Member_ValueChanged(alroVel.Training.Member.dravivioITrainingMember member, alroVel.dravivioAttributeValue attrVal)
        {
            //we are only interested in wheel rotation attributes
            if (attrVal.Attribute != alroVel.dravivioAttribute.WHEEL_ROTATION)
                return;

            // The cast uses as, so a member that is not a profile member produces event args whose
            // Member is null.
            OnMemberDistanceChanged(new MemberDistanceChangedEventArgs(member as dravivioITrainingProfileMember));
        }

        private void ClearMembers()
        {
            // A copy is iterated because RemoveMember removes from _members during the loop.
            foreach (var m in _members.ToList())
                RemoveMember(m);
        }

        private void RemoveMember(alroVel.Training.Member.dravivioITrainingMember member)
        {
            // This is a hard cast, so a member of another type throws InvalidCastException.
            var m = (dravivioITrainingProfileMember)member;
            Members.Remove(m);

            m.ValueChanged -= Member_ValueChanged;

            OnMemberDistanceChanged(new MemberDistanceChangedEventArgs(m, removed: true));
        }

        private void AddMember(alroVel.Training.Member.dravivioITrainingMember member)
        {
            var m = (dravivioITrainingProfileMember)member;
            // Without this check, a member added twice would get a second ValueChanged handler and
            // a second event.
            if (Members.Contains(m))
                return;

            Members.Add(m);

            m.ValueChanged += Member_ValueChanged;

            OnMemberDistanceChanged(new MemberDistanceChangedEventArgs(m));
        }

        private void AddMemebers(IEnumerable<alroVel.Training.Member.dravivioITrainingMember> members)
        {
            if (members == null)
                return;

            foreach (var m in members)
                AddMember(m);
        }

        private void OnMemberDistanceChanged(MemberDistanceChangedEventArgs args)
        {
            // The handler is captured before marshalling, so the UI thread invokes the subscribers
            // as they were when the event was raised.
            var handler = MemberDistanceChanged;
            if (handler != null)
            {
                Execute.OnUIThread(() => handler(this, args));
            }
        }

        #endregion Private Methods

    }
}
