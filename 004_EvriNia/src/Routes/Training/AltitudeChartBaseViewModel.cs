/*
 * Holds a route's geometry points and split distances for an altitude chart, and answers
 * index-based and distance-based queries on them. Both public constructors chain to the private
 * one, which reads the logged user's unit system once and falls back to metric when no user is
 * logged in. They then assign Points and Splits. The Points setter swaps null for an empty list
 * and calls the OnPointsChanged hook before raising the change notification, so derived classes
 * can rebuild cached data first. Bounds and slope queries read Points on every call and keep no
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.Route.RoutePoint;
using alroVel.Training.Profile;
using alroVel.User;

namespace EvriNia.Routes.Training
{
  public class AltitudeChartBaseViewModel : PropertyChangedBase
  {
    private IList< dravivioRouteGeometryPoint > _points;
    private IList< double > _splits;
    private readonly dravivioUser.dravivioUserUnitSystem _unitSystem;

    private AltitudeChartBaseViewModel()
    {
      var user = IoC.Get< dravivioApplicationBackend >().LoggedUser;
      _unitSystem = user?.UnitSystem ?? dravivioUser.dravivioUserUnitSystem.Metric;
    }
    
    public AltitudeChartBaseViewModel(IList< dravivioRouteGeometryPoint > points) : this()
    {
      Points = points;
      // The setter turns null into an empty list, so Splits is never null after construction.
      Splits = null;
    }

    public AltitudeChartBaseViewModel(dravivioRoute route) : this()
    {
      // The geometry points are copied into a new list, so adding to or removing from the route's
      // own collection later does not change the chart's list.
      Points = new List< dravivioRouteGeometryPoint >(route.GeometryPoints.ToArray());
      Splits = route.Splits.Select(s => (double)s.Distance).ToList();
    }

    public IList< dravivioRouteGeometryPoint > Points
    {
      get { return _points; }
      set
      {
        _points = value ?? new List< dravivioRouteGeometryPoint >(0);
        OnPointsChanged();
        NotifyOfPropertyChange(() => Points);
      }
    }

    public IList< double > Splits
    {
      get { return _splits; }
      set { _splits = value ?? new List< double >(0); NotifyOfPropertyChange(() => Splits);}
    }

    public int Count { get { return Points.Count; } }

    public dravivioUser.dravivioUserUnitSystem UnitSystem { get { return _unitSystem; } }

    public double GetDistance(int index)
    {
      return Points[index].Distance;
    }
    
    public double GetAltitude(int index)
    {
      return Points[index].Altitude;
    }
    
    public double GetAltitudeInDistance(double dist)
    {
      return dravivioRouteMath.GetAltitudeInDistance(Points, dist);
    }
    
    public double GetMemberAltitude(dravivioITrainingProfileMember member)
    {
      // A null member, or a member whose altitude equals double.MinValue, falls back to the
      // altitude at distance 0.
      return member != null && member.Altitude != double.MinValue ? member.Altitude : GetAltitudeInDistance(0);
    }

    public virtual MinMax< double > GetDistanceBounds()
    {
      var ret = new MinMax<double>();
      var pointsCount = Count; 
      // With no points the default MinMax is returned, which is 0 and 0 for double.
      if (pointsCount <= 0)
        return ret;

      ret.Min = 0;
      // Min is fixed at 0, and Max is the last point's distance. This relies on the points being
      // in distance order.
      ret.Max = GetDistance(pointsCount - 1);
      return ret;
    }

    public virtual MinMax< double > GetAltitudeBounds()
    {
      var ret = new MinMax<double>();
      var pointsCount = Count; 
      if (pointsCount <= 0)
        return ret;

      ret.Min = ret.Max = GetAltitude(0);
      for (int i = 1; i < pointsCount; i++)
      {
        var val = GetAltitude(i);
        ret.Min = Math.Min(ret.Min, val);
        ret.Max = Math.Max(ret.Max, val);
      }

      return ret;
    }

    public double GetSlopeDistance(int index)
    {
      var dist = Points[index].Distance;
      // Slope is sampled at the midpoint of a segment, so points at 100 and 200 give 150. The last
      // point has no successor and returns its own distance.
      var nextIdx = index + 1;
      if (nextIdx < Count)
        dist = (dist + Points[nextIdx].Distance) / 2;
      return dist;
    }

    public double GetSlope(double dist)
    {
      return dravivioRouteMath.GetSlopeInDistance(Points, dist);
    }
    
    protected virtual void OnPointsChanged()
    {
    }
  }
}
