using System;
using System.Linq;
using alroVel.Api;
using alroVel.User;
using alroVel.Synchronization;
using System.Xml.Serialization;

namespace alroVel.Challenge
{
    public class dravivioChallenge: dravivioSynchronizationIdObject
    {
        private dravivioChallengeInfo _info;
        private dravivioUser _user;
        private dravivioChallengeResult[] results;
        private dravivioChallengeSegment[] segments;
        private dravivioChallengeRecommendation[] _recommendations;
        private dravivioChallengeFriendInfo[] friends;
        private int _myPosition;
        private alroVel.Challenge.dravivioChallengeResult myresult;

        public dravivioChallenge()
        {
        }

        /// <summary>
        /// One day: SYNC_PERIOD_GENERAL is 86400 seconds, the same as the base default.
        /// </summary>
        public override System.TimeSpan SynchronizationPeriod
        {
            get
            {
                return TimeSpan.FromSeconds(SYNC_PERIOD_GENERAL);
               
            }
        }

        protected override void CreateSynchronizer()
        {
			// The synchronizer is created once and then reused across syncs.
			if(_synchronizer == null)
            _synchronizer = new dravivioChallengeSynchronizer(this);
        }

        public dravivioChallenge(dravivioUser localOwner)
        {
            _user = localOwner;
        }
        /// <summary>
        /// Gets or sets friends participated in certain challenge
        /// </summary>
        public dravivioChallengeFriendInfo[] Friends
        {
            get
            {
                return friends;
            }
            set
            {
                friends = value;
            }
        }

        /// <summary>
        /// Gets friends results from challenge
        /// </summary>
        public dravivioChallengeResult[] FriendsResults
        {
            get
            {
                // Returns an empty array, never null, when results or friends are missing.
                if (results == null || results.Length == 0 || friends == null || friends.Length == 0)
                    return new dravivioChallengeResult[0];
                // Keeps only results whose UserID matches a friend. A friend listed twice yields
                // that result twice.
                return results.Join(friends, res => res.UserID, frn => frn.UserID, (res, frn) => res).ToArray();
            }
        }
        /// <summary>
        /// Gets my challenge result
        /// </summary>
        public alroVel.Challenge.dravivioChallengeResult MyResult
        {
            get
            {
                return myresult;
            }
            set
            {
                myresult = value;
            }
        }
        /// <summary>
        /// Gets my position in challenge
        /// </summary>
        public int MyPosition
        {
            get
            {
                return _myPosition;
            }
            set
            {
                _myPosition = value;
            }
        }
        /// <summary>
        /// Gets or sets recommended routes and workouts
        /// </summary>
        public alroVel.Challenge.dravivioChallengeRecommendation[] Recommendations
        {
            get
            {
                return _recommendations;
            }
            set
            {
                _recommendations = value;
            }
        }
        /// <summary>
        /// Gets or sets challenge segments
        /// </summary>
        public alroVel.Challenge.dravivioChallengeSegment[] Segments
        {
            get
            {
                return segments;
            }
            set
            {
                segments = value;
            }
        }
        /// <summary>
        /// Gets or sets progress of user in a challenge
        /// </summary>
        /// <returns>0-n, finished -> 1.0</returns>
        public float GetProgressForResult(alroVel.Challenge.dravivioChallengeResult result)
        {
            // Averages per-segment progress over all challenge segments, so a segment without a
            // result counts as 0. Example: with 3 segments and results of 1.0 and 0.5, progress is
            // 0.5.
            if (Segments == null || Segments.Length == 0)
                return 0f;
            float sum = 0f;
            foreach (var s in result.Segments)
                sum += GetProgressForResult(s);
            return sum / Segments.Length;
        }
        /// <summary>
        /// Gets or sets progress of user in a challenge
        /// </summary>
        /// <returns>0-n, finished -> 1.0</returns>
        public float GetProgressForResult(alroVel.Challenge.dravivioChallengeResultSegment result)
        {
            // First throws InvalidOperationException when no challenge segment has this SegmentID.
            return segments.First(s => s.Info.SegmentID == result.SegmentID).Info.GetProgressForResult(result);
        }
        /// <summary>
        /// Gets the results for the challenge
        /// </summary>
        public alroVel.Challenge.dravivioChallengeResult[] Results
        {
            get
            {
                return results; 
            }
            set
            {
                results = value;
            }
        }
        /// <summary>
        /// Overrides the sunc decision
        /// </summary>
        /// <returns></returns>
        protected override bool ShouldSynchronizeSelf()
        {

            // sync only when not finished
            if (Info.Status == dravivioChallengeStatus.finished)
                return false;

            // Reached only for challenges that are not finished. A finished challenge never syncs,
            // even if it has no server id yet.
            return base.ShouldSynchronizeSelf();
        }
		#region Properties

		[XmlIgnore]
		[dravivioSynchronizationMark(false)]
		public dravivioUser User
		{
			get { return _user; }
			set
			{
				// The user can be set only once. Assigning the same user again is allowed.
				if (_user != null && _user != value)
					throw new InvalidOperationException("cannot rewrite user!!!");
				_user = value;
			}
		}
        /// <summary>
        /// Gets the basic challenge information
        /// </summary>
        public dravivioChallengeInfo Info
        {
            get
            {
                return _info;
            }
            set
            {
                _info = value;
            }
        }
        #endregion

    }
}
