/*
 * Extends the altitude chart with the local rider's position, a gears panel and the distances
 * where the route's gradient changes. The base constructor sets Points, which calls
 * OnPointsChanged, so _slopeChanges is filled before LocalUser is assigned. C# runs field
 * initializers before the base constructor, so the list already exists at that point. LocalUser
 * subscribes to the member's ValueChanged event and re-raises only distance changes as
 * LocalUserDistance notifications. The route constructor shows gears only when asked to and when
 * the user's trainer supports gearing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using alroVel;
using alroVel.Route.RoutePoint;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using alroVel.User;
using EvriNia.Training.CurrentDataPanel;

namespace EvriNia.Routes.Training
{
  public class AltitudeChartDetailViewModel : AltitudeChartBaseViewModel
  {
    public AltitudeChartDetailViewModel(
      IList< dravivioRouteGeometryPoint > points, bool showUserName = false, CurrentGearsViewModel gears = null) : base(points)
    {
      ShowUserName = showUserName;
      Gears = gears;
    }

    public AltitudeChartDetailViewModel(
      alroVel.Route.dravivioRoute route, dravivioITrainingProfileLocalMember localUser, bool showUserName = false,
      bool showGears = false) : base(route)
    {
      LocalUser = localUser;
      ShowUserName = showUserName;
      
      // GetUser reads _localUser, so LocalUser must be assigned before this line. A member that is
      // not a dravivioTrainingProfileLocalUser yields null, and the gears stay hidden.
      var user = GetUser();
      // With this constructor Gears always exists, even when hidden. The points constructor can
      // leave it null.
      Gears = new CurrentGearsViewModel();
      if (showGears && user != null && user.DeviceManager.Trainer.SupportGearing)
      {
        Gears.SetData(user.Bike.Gears);
        Gears.Visible = true;
      }
    }
    
    public dravivioITrainingProfileLocalMember LocalUser
    {
      get { return _localUser; }
      set
      {
        // Unhooking the previous member before replacing it stops that member from raising
        // notifications on this view model.
        if (_localUser != null)
          _localUser.ValueChanged -= LocalUser_ValueChanged;
        _localUser = value;
        if (_localUser != null)
          _localUser.ValueChanged += LocalUser_ValueChanged;

        NotifyOfPropertyChange(() => LocalUserDistance);
      }
    }

    public bool ShowUserName { get; private set; }
    
    public CurrentGearsViewModel Gears { get; private set; }

    public double LocalUserDistance
    {
      get
      {
        return _localUser?.Distance ?? 0;
      }
    }

    public double LocalUserAltitude
    {
      get { return GetMemberAltitude(_localUser); }
    }

    public double LocalUserSlope { get { return _localUser != null ? _localUser.Slope : 0; } }

    public List< double > SlopeChanges { get { return _slopeChanges; } }

    private void LocalUser_ValueChanged(dravivioITrainingMember member, dravivioAttributeValue attrVal)
    {
      if (attrVal.Attribute != dravivioAttribute.Distance)
        return;
      
      NotifyOfPropertyChange(() => LocalUserDistance);
    }

    private dravivioUser GetUser()
    {
      var tProfile = _localUser as dravivioTrainingProfileLocalUser;
      return tProfile?.User;
    }

    protected override void OnPointsChanged()
    {
      base.OnPointsChanged();
      
      _slopeChanges.Clear();

      var points = Points;
      if (points == null || points.Count <= 0)
        return;
      
      var count = points.Count;
      var dist = GetSlopeDistance(0);
      var lastSlope = Math.Round(GetSlope(dist), 1);
      // The first point's rounded slope is the baseline, and the loop skips the first and last
      // points. For example, a slope of 2.0 followed by 2.5 records the second point's distance
      // and makes 2.5 the new baseline.
      for (var i = 1; i < count - 1; i++)
      {
        dist = GetSlopeDistance(i);
        var slope = Math.Round(GetSlope(dist), 1);
        // The comparison is against the last recorded slope, not the previous point's slope. A
        // slow drift therefore adds up until it reaches the delta.
        if (Math.Abs(lastSlope - slope) < _slopeChangeDelta) 
          continue;
        
        _slopeChanges.Add(points[i].Distance);
        lastSlope = slope;
      }
    }
    
    private dravivioITrainingProfileLocalMember _localUser;
    private List< double > _slopeChanges = new List<double>(64);
    private const double _slopeChangeDelta = 0.1;
  }
}
