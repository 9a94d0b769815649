using log4net;

namespace alroVel.Route.OldModel
{
    /// <summary>
    /// Declares a callback that receives a single interesting point.
    /// </summary>
    public delegate void InterestingPointAction(InterestingPoint p);
}
