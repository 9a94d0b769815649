/*
 * A user control that hosts whichever of the route browser or the video player box is not shown in
 * the main area. SetSwappableContent must supply both elements before SetViewMode is called with
 * Video or Map, because those modes use them directly. Each mode sets the control's height and
 * shows or hides a shadow border.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using EvriNia.Helper;
using EvriNia.Routes.GoogleMapsComponent;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{

  public partial class SecondaryView : UserControl
  {
    private const double MAP_HEIGHT = 300.0;

    private const double VIDEO_HEIGHT = 168.75;

    private VtRouteBrowser browser;

    private FrameworkElement videoPlayerBox;

    public bool HasSwappableContent
    {
      get
      {
        if (browser != null)
        {
          return videoPlayerBox != null;
        }
        return false;
      }
    }

    public SecondaryView()
    {
      InitializeComponent();
    }

    public void SetSwappableContent(VtRouteBrowser browser, FrameworkElement videoPlayerBox)
    {
      this.browser = browser;
      this.videoPlayerBox = videoPlayerBox;
    }

    public void SetViewMode(TrainingViewMode viewMode)
    {
      switch (viewMode)
      {
        case TrainingViewMode.Video:
          // In Video mode the browser moves here at 300 high. The border appears only if the video
          // box has loaded.
          SwapContent(browser);
          Height = 300.0;
          SetBorder(videoPlayerBox.IsLoaded);
          break;
        case TrainingViewMode.Map:
          SwapContent(videoPlayerBox);
          Height = 168.75;
          SetBorder(false);
          break;
        default:
          // Any other mode empties the control but keeps the border and the 300 height.
          Content = null;
          SetBorder(show: true);
          Height = 300.0;
          break;
      }
    }

    private bool SwapContent(FrameworkElement content)
    {
      // Returns false when the element is already hosted, so it is not detached and re-added.
      if (base.Content == content)
      {
        return false;
      }
      // A WPF element can have only one logical parent, so it must leave its current host first.
      UIHelper.RemoveFromParent(content);
      base.Content = content;
      return true;
    }

    private void SetBorder(bool show)
    {
      // The border update is queued at Background priority. FindResource throws if either named
      // resource is missing.
      base.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate
      {
        BorderBrush = (show ? ((Brush)FindResource("VTShadowBrush")) : null);
        BorderThickness = ((!show) ? default(Thickness) : ((Thickness)FindResource("VTBottomLeftShadow")));
      });
    }
  }
}
