/*
 * Holds one recommendation as independent settable properties over private fields declared at the
 * end of the class. Nothing is validated or derived, so each value reads back exactly as it was
 * set.
 */
namespace alroVel.Challenge
{
    public class dravivioChallengeRecommendation
    {
        public bool IsFinished
        {
            get { return _isFinished; }
            set { _isFinished = value; }
        }

        public string VideoScreenURL
        {
            get { return _videoSCteenURL; }
            set { _videoSCteenURL = value; }
        }

        public string RouteCountryCode
        {
            get { return _routeCOuntryCOde; }
            set { _routeCOuntryCOde = value; }
        }

        public string WorkoutType
        {
            get { return _workoutType; }
            set { _workoutType = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public int ObjectID
        {
            get { return _objectID; }
            set { _objectID = value; }
        }

        /// <summary>
        /// As with any enum property, an integer outside the declared members is stored and
        /// returned unchanged.
        /// </summary>
        public dravivioChallengeRecommendationType Type
        {
            get { return _type; }
            set { _type = value; }
        }
        private dravivioChallengeRecommendationType _type;
        private int _objectID;
        private string _title;
        private string _workoutType;
        private string _routeCOuntryCOde;
        private string _videoSCteenURL;
        private bool _isFinished;
    }
}
