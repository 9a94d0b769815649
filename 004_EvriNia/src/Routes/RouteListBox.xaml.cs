/*
 * Shows route overviews in a list. A single click on a route's button opens a RouteDetailView
 * popup for that route, and a double click goes to the pre-training view. Detail popups are
 * children of gPanel, and OpenDetail closes any existing one first, so it leaves a single popup.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.User;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvriNia.Controls;
using EvriNia.Main;
using EvriNia.Routes.PreTraining;

namespace EvriNia.Routes
{
	/// <summary>
	/// Interaction logic for RouteListBox.xaml
	/// </summary>
	public partial class RouteListBox : TableListBoxBase
	{
		public static readonly DependencyProperty EmptyListMessageProperty =
			DependencyProperty.Register("EmptyListMessage", typeof(string), typeof(RouteListBox), new PropertyMetadata(""));

		public dravivioUser.dravivioUserUnitSystem LengthUnit { get; private set; }
		public string EmptyListMessage
		{
			get { return (string)GetValue(EmptyListMessageProperty); }
			set { SetValue(EmptyListMessageProperty, value); }
		}

		public RouteListBox()
		{
			// The designer has no logged user, so design mode uses Metric instead of asking IoC.
			if (DesignerProperties.GetIsInDesignMode(this))
				LengthUnit = dravivioUser.dravivioUserUnitSystem.Metric;
			else
				LengthUnit = IoC.Get<dravivioApplicationBackend>().LoggedUser.UnitSystem;

			InitializeComponent();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			var btn = (Button)sender;
			var route = btn.DataContext as dravivioRouteOverview;
			if (route != null)
			{
				// Anchors the popup at the bottom centre of the button, in this control's
				// coordinates; OpenDetail converts the point to gPanel's.
				var btnPosition = btn.TranslatePoint(new Point(btn.ActualWidth / 2, btn.ActualHeight), this);

				// Clicking the button of the route already shown closes its popup instead of
				// reopening it.
				if (IsDetailOpened(route))
					CloseDetail();
				else
					OpenDetail(btnPosition, route);
			}
		}
		private void Button_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var route = ((Button)sender).DataContext as dravivioRouteOverview;
			if (route != null)
			{
				CloseDetail();
				IoC.Get<IEventAggregator>().PublishOnUIThread(new MainNavigateMessage(new PretrainingView(route)));
			}
		}

		public bool IsDetailOpened(dravivioRouteOverview route)
		{
			return gPanel.Children.OfType<RouteDetailView>().Any(a => a.Route == route);
		}
		public void OpenDetail(Point position, dravivioRouteOverview route)
		{
			CloseDetail();
			position = TranslatePoint(position, gPanel);
			gPanel.Children.Add(new RouteDetailView(route, position, AsTable));
		}
		public override void CloseDetail()
		{
			// Walks backwards so RemoveAt does not shift children that are still to be checked.
			for (var i = gPanel.Children.Count - 1; i >= 0; i--)
				if (gPanel.Children[i] is RouteDetailView)
					gPanel.Children.RemoveAt(i);
		}
	}
}
