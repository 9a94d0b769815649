using alroVel.Route;
using alroVel.Training.Member;

namespace alroVel.Training.Profile
{
    /// <summary>
    /// A ride of a route: its riders (of this computer, virtual partners, online racers) move along it; in race
    /// mode they race each other.
    /// </summary>
    public class dravivioTrainingProfile : dravivioTraining
    {
        public dravivioTrainingProfile(dravivioRoute route, bool raceMode)
        {
            Route = route;
            RaceMode = raceMode;
        }

        public dravivioRoute Route { get; private set; }

        public bool RaceMode { get; private set; }

        public override dravivioTrainingType TrainingType
        {
            get { return dravivioTrainingType.Route; }
        }

        /// <summary>
        /// Adds the rider; each rider of the route gets the next race number (the pin shown on the map).
        /// </summary>
        public override bool AddMember(dravivioTrainingMember member)
        {
            if (!base.AddMember(member))
                return false;
            if (member is dravivioITrainingProfileMember profileMember)
                profileMember.RaceNumber = Members.Length;
            return true;
        }
    }
}
