using alroVel.Activity;
using alroVel.User;

namespace alroVel.Training.Member
{
    /// <summary>
    /// A rider of this computer: a user whose ride is recorded as an activity of the activity manager.
    /// </summary>
    public abstract class dravivioTrainingLocalUser : dravivioTrainingMember
    {
        protected readonly dravivioActivityManager activityManager;
        protected dravivioActivity mainActivity;

        protected dravivioTrainingLocalUser(dravivioTraining training, dravivioUser user, dravivioActivityManager activityManager) : base(training)
        {
            User = user;
            this.activityManager = activityManager;
        }

        public dravivioUser User { get; private set; }

        /// <summary>
        /// The activity of the ride (null before the ride starts).
        /// </summary>
        public dravivioActivity Activity
        {
            get { return mainActivity; }
        }

        public bool IsPedaling { get; protected set; }

        public override string MemberName
        {
            get { return User.UserName; }
        }

        public override string MemberAvatarUrl
        {
            get { return User.AvatarURL; }
        }

        public override string MemberCountryCode
        {
            get { return User.CountryCode; }
        }

        public override float MemberWeight
        {
            get { return User.Weight; }
        }

        /// <summary>
        /// Uploads the activity of the ride to the server.
        /// </summary>
        public void ImportRunningActivity()
        {
            if (mainActivity != null)
                activityManager.ImportActivity(mainActivity);
        }

        /// <summary>
        /// Deletes the activity of the ride from this computer.
        /// </summary>
        public void DeleteRunningActivity()
        {
            if (mainActivity != null)
                activityManager.DeleteActivityLocal(mainActivity);
        }
    }
}
