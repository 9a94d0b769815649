using alroVel.Training.Member;
using System;

namespace alroVel.Training.Profile
{
    /// <summary>
    /// Profile member hold a bunch of impotant information for multitraing.
    /// Object extended this interface should own a profile which changes with the trainig to hold the imporatant information.
    /// The cyclist at least holds a bunch of sensors data  like power, speed and heart rate.
    /// </summary>
    public interface dravivioITrainingProfileMember : dravivioITrainingMember
    {
        /// <summary>
        /// The distance at the moment ,( remained distance normally)
        /// </summary>
        double Distance { get; }

        /// <summary>
        /// Distance is described as normally the remaining distance; this property is kept separate
        /// from it.
        /// </summary>
        double ElapsedDistance { get; }

        /// <summary>
        /// Altitude of the cyclist on its own virtual route,YtY
        /// </summary>
        double Altitude {get;}

        /// <summary>
        /// The longtitude of the cyclist on its own virtual route,Ytx
        /// </summary>
        double Longitude { get; }

        /// <summary>
        /// The latitude of the cyclist on its own virtual route,Ytx
        /// </summary>
        double Latitude { get; }

        /// <summary>
        /// The name (or number) of yellow bike user in case of slope mode at the end route.
        /// It is typical competion situatoin where the last person is a racing competitor.
        /// </summary> 
        int RaceNumber { get; set; }
        /// <summary>
        /// Total time the user needs to finish the route, the user would stop.
        /// </summary>
        TimeSpan FinishTime { get; }

        /// <summary>
        /// IsSkipToDistanceAllowed is the matching check. The bool result lets the caller see
        /// whether the skip was accepted.
        /// </summary>
        bool SkipToDistance(double distToSkip);

        bool IsSkipToDistanceAllowed();

        /// <summary>
        /// The delegate takes the concrete dravivioTrainingMember, not this interface, so handlers
        /// get the class type.
        /// </summary>
        event dravivioTrainingMemberAction onFinish;

        
    }
}
