/*
 * A base view for route training that drives a Google Maps page inside a CefSharp browser, with
 * the map object exposed to script as "geApp". The map is only configured once both the browser
 * has initialized and the map reports it is prepared, in whichever order those happen. Distance
 * updates from the local user move the route position, throttled while street view is active, and
 * trigger a street view check about every 100 units. Other members' distance updates move their
 * partner markers. Derived classes must override the script hooks. Unloading removes every handler
 * and disposes the browser.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using CefSharp;
using alroVel;
using alroVel.Training;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using EvriNia.Controls;
using EvriNia.Properties;
using EvriNia.Routes.GoogleMapsComponent;
using EvriNia.Routes.Messages;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{

  public class TrainingViewBase : EvriNia.Training.TrainingBase, IHandle<EvriNia.Training.PauseTrainingMessage>, IHandle, IHandle<EvriNia.Training.StartTrainingMessage>, IHandle<MapZoomMessage>, IHandle<StreetviewRefreshRateChangedMessage>
  {
    /// <summary>
    /// The distance that must be covered before the next street view check.
    /// </summary>
    private const int DISTANCE_CHECK = 100;

    protected readonly GoogleMaps map;

    protected readonly dravivioTrainingProfileLocalUser member;

    protected readonly IEventAggregator messenger;

    protected VtRouteBrowser browser;

    private bool browserReady;

    private bool googleReady;

    private bool streetViewActive;

    /// <summary>
    /// A default in seconds that the constructor replaces with the stored setting.
    /// </summary>
    private int streetviewRefreshRate = 5;

    private double lastUpdate;

    private double lastDistanceCheck;

    /// <summary>
    /// While street view is active, the position updates only after the refresh rate has passed
    /// since the last update. With a rate of 5 and a last update at 100, it updates once elapsed
    /// time exceeds 105. Otherwise it always updates.
    /// </summary>
    private bool UpdatePosition
    {
      get
      {
        if (streetViewActive)
        {
          return member.Training.ElapsedTime - (double)streetviewRefreshRate > lastUpdate;
        }
        return true;
      }
    }

    public TrainingViewBase(dravivioTrainingProfileLocalUser member)
    {
      this.member = member;
      messenger = IoC.Get<IEventAggregator>();
      messenger.Subscribe(this);
      member.ValueChanged += member_ValueChanged;
      member.ProfileTraining.MemberAdded += ProfileTraining_MemberAdded;
      // The local user is excluded here because its changes are handled by member_ValueChanged.
      foreach (dravivioITrainingMember trainingMember in member.ProfileTraining.Members)
      {
        if ((object)trainingMember != (object)member)
        {
          trainingMember.ValueChanged += m_ValueChanged;
        }
      }
      map = new GoogleMaps();
      map.OnInvokeScript += map_OnInvokeScript;
      map.SourceChanged += map_SourceChanged;
      map.OnUserMarkerInitialized += map_OnUserMarkerInitialized;
      map.OnEvaluateZoomScript += map_OnEvaluateZoomScript;
      map.OnGoogleMapsPrepared += Map_OnGoogleMapsPrepared;
      map.OnViewModeChanged += Map_OnViewModeChanged;
      SetStreetviewRefreshRate();
      browser = new VtRouteBrowser();
      browser.SizeChanged += browser_SizeChanged;
      browser.IsBrowserInitializedChanged += Browser_IsBrowserInitializedChanged;
      // Registered with isAsync set to false, so page script calls this object through CefSharp's
      // synchronous binding.
      browser.JavascriptObjectRepository.Register("geApp", map, isAsync: false);
      new VtWebBrowserObjectBinder(browser, new string[] { "geApp" });
      Unloaded += TrainingViewBase_Unloaded;
    }

    private void Map_OnViewModeChanged(bool set)
    {
      streetViewActive = set;
    }

    public void InitBrowser()
    {
      map.InitializeGoogleMaps();
    }

    private void Browser_IsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // This flag can also turn false again, which blocks SetMap until it becomes true.
      browserReady = (bool)e.NewValue;
      if (browserReady && googleReady)
      {
        SetMap();
      }
    }

    private void Map_OnGoogleMapsPrepared(object sender, EventArgs e)
    {
      googleReady = true;
      if (browserReady && googleReady)
      {
        SetMap();
      }
    }

    private void SetMap()
    {
      // Partners are every member except the local user, compared by reference.
      dravivioITrainingProfileMember[] array = (from m in member.ProfileTraining.Members.Cast<dravivioITrainingProfileMember>()
                                           where (object)m != (object)member
                                           select m).ToArray();
      map.InitVirtualpartners(array);
      map.SetMapType();
      map.SetRoute(member.ProfileTraining.Route);
      map.DisableUI();
    }

    private void SetStreetviewRefreshRate()
    {
      streetviewRefreshRate = RideSettings.Default.StreetviewRefreshRate;
    }

    private void TrainingViewBase_Unloaded(object sender, RoutedEventArgs e)
    {
      foreach (dravivioITrainingMember trainingMember in this.member.ProfileTraining.Members)
      {
        if ((object)trainingMember != (object)this.member)
        {
          trainingMember.ValueChanged -= m_ValueChanged;
        }
      }
      map.OnInvokeScript -= map_OnInvokeScript;
      map.SourceChanged -= map_SourceChanged;
      map.OnUserMarkerInitialized -= map_OnUserMarkerInitialized;
      map.OnEvaluateZoomScript -= map_OnEvaluateZoomScript;
      map.OnGoogleMapsPrepared -= Map_OnGoogleMapsPrepared;
      map.OnViewModeChanged -= Map_OnViewModeChanged;
      Unloaded -= TrainingViewBase_Unloaded;
      member.ValueChanged -= member_ValueChanged;
      this.member.ProfileTraining.MemberAdded -= ProfileTraining_MemberAdded;
      browser.IsBrowserInitializedChanged -= Browser_IsBrowserInitializedChanged;
      browser.SizeChanged -= browser_SizeChanged;
      // The browser is disposed and cleared, so this view cannot show the map again after
      // unloading.
      browser.Dispose();
      browser = null;
    }

    private void browser_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      map.Resize();
    }

    protected void ProfileTraining_MemberAdded(dravivioTrainingMember member)
    {
      member.ValueChanged += m_ValueChanged;
      // The new member gets a map marker by race number and then moves with its distance updates.
      map.AddPartner((member as dravivioITrainingProfileMember).RaceNumber);
    }

    protected void m_ValueChanged(dravivioITrainingMember member, dravivioAttributeValue val)
    {
      if (!(member is dravivioITrainingProfileMember profileMember))
      {
        return;
      }
      if (val.Attribute == dravivioAttribute.Distance)
      {
        map.SetPartnerPosition(profileMember.RaceNumber, profileMember.Distance, profileMember.Latitude, profileMember.Longitude);
      }
    }

    protected void member_ValueChanged(dravivioITrainingMember member, dravivioAttributeValue val)
    {
      if (val.Attribute == dravivioAttribute.Distance && UpdatePosition)
      {
        dravivioITrainingProfileMember profileMember = (dravivioITrainingProfileMember)member;
        double distance = profileMember.Distance;
        map.SetRoutePosition(distance, profileMember.Latitude, profileMember.Longitude);
        // A check runs after more than 100 units of progress, or when the distance goes backwards.
        // For example, with the last check at 1000, a distance of 1101 or of 900 both trigger one.
        if (distance - lastDistanceCheck > 100.0 || lastDistanceCheck > distance)
        {
          map.CheckStreetview(distance, profileMember.Latitude, profileMember.Longitude);
          lastDistanceCheck = distance;
        }
        // lastUpdate is recorded only in street view, because UpdatePosition only uses it then.
        if (streetViewActive)
        {
          lastUpdate = this.member.Training.ElapsedTime;
        }
      }
    }

    /// <summary>
    /// The map events are subscribed in the constructor, so a derived class that does not override
    /// these throws as soon as the event fires.
    /// </summary>
    protected virtual Task<int> map_OnEvaluateZoomScript(string scriptName)
    {
      throw new NotImplementedException("implement in derived class");
    }

    protected virtual void map_OnInvokeScript(string scriptName, object[] arguments = null)
    {
      throw new NotImplementedException("implement in derived class");
    }

    protected virtual void map_SourceChanged(string url)
    {
      throw new NotImplementedException("implement in derived class");
    }

    private void map_OnUserMarkerInitialized(object sender, EventArgs e)
    {
      // Dragging the user marker stays enabled only when the member allows skipping to a distance.
      if (!member.IsSkipToDistanceAllowed())
      {
        map.DisableDrag();
      }
    }

    public void Handle(EvriNia.Training.PauseTrainingMessage message)
    {
      map.ZoomToRoute();
    }

    public void Handle(EvriNia.Training.StartTrainingMessage message)
    {
      // A warm-up start leaves the zoom and centre unchanged.
      if (!message.WarmUp)
      {
        map.SetZoom(RideSettings.Default.MapDefaultZoom, false);
        map.CenterToPoint(member.ProfileTraining.Route.OverView.Latitude, member.ProfileTraining.Route.OverView.Longitude);
      }
    }

    public void Handle(MapZoomMessage message)
    {
      if (message.Zoom == ZoomType.zoomin)
      {
        map.ZoomIn();
      }
      else
      {
        map.ZoomOut();
      }
    }

    public void Handle(StreetviewRefreshRateChangedMessage message)
    {
      SetStreetviewRefreshRate();
    }
  }
}
