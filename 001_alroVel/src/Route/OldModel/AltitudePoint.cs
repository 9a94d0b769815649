using log4net;

namespace alroVel.Route.OldModel
{
    /// <summary>
    /// Declares a callback that receives a single altitude point.
    /// </summary>
    public delegate void AltitudePointAction(AltitudePoint p);


}
