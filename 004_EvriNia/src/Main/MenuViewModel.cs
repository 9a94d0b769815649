/*
 * Menu commands that each build a new view and publish it as a MainNavigateMessage on the UI
 * thread, where the main window view model makes it the main content. Logout goes to the users
 * manager instead, and the AR routes entry first looks up a fixed category, publishing an error
 * notification if it cannot get it.
 */
using System.Windows;
using Caliburn.Micro;
using alroVel;
using alroVel.Category;
using alroVel.Route;
using alroVel.User;
using EvriNia.Activities;
using EvriNia.Challenges;
using EvriNia.Dashboard;
using EvriNia.OnlineRaces;
using EvriNia.OtherRides;
using EvriNia.Routes;
using EvriNia.Routes.Created;
using EvriNia.Settings;
using EvriNia.User;
using EvriNia.Workouts;
using EvriNia.Workouts.Tp;
using alroVel.Logging.GA;

namespace EvriNia.Main {
	public class MenuViewModel {
		private const int RoutesArCategoryId = 19;

		private readonly IEventAggregator _messenger;
		private readonly dravivioApplicationBackend _appBackend;
		private readonly dravivioUsersManager _usersManager;

		/// <summary>
		/// Dependencies are injected; the route manager alone is fetched from the IoC container on
		/// demand.
		/// </summary>
		public MenuViewModel(dravivioApplicationBackend appBackend, dravivioUsersManager usersManager, IEventAggregator messenger) {
			_appBackend = appBackend;
			_usersManager = usersManager;
			_messenger = messenger;
		}

		public void Dashboard() {
			MainNavigate(new DashboardView());
		}

		public void Career() {
			MainNavigate(new MyCareerView());
		}

		public void AllRoutes() {
			MainNavigate(new Routes.CategoriesView());
		}

		#region Routes

		/// <summary>
		/// Returns silently when no route manager is available; a null category shows an error
		/// notification instead of navigating.
		/// </summary>
		public void RoutesAR() {
			dravivioRouteManager routeManager = GetRouteManager();
			if (routeManager == null)
				return;
			dravivioCategory routesArCategory = routeManager.GetCategoryById(RoutesArCategoryId);
			if (routesArCategory == null) {
				NotificationError("Cannot download AR Routes category. " + Properties.Resources.errInternetTryAgain);
				return;
			}
			MainNavigate(new CategoryRoutesView(routesArCategory));
		}

		public void RoutesDownloaded() {
			MainNavigate(new DownloadedRoutesView());
		}

		public void RoutesCreated() {
			MainNavigate(new CreatedRoutesView());
		}

		#endregion Routes

		#region Workouts

		public void AllWorkouts() {
			MainNavigate(new Workouts.CategoriesView());
		}

		public void ImportWorkout() {
			MainNavigate(new WorkoutImportView());
		}

		public void TrainingPeaksWOD() {
			MainNavigate(new TpWodListView());
		}

		#endregion Workouts

		public void FreeRide() {
			MainNavigate(new FreeRideView());
		}

		public void FtpTest() {
			MainNavigate(new FtpTestView());
		}

		public void Challenges() {
			MainNavigate(new ChallengesView());
		}

		public void OnlineRaces() {
			MainNavigate(new OnlineRacesView());
		}

		public void Activities() {
			MainNavigate(new ActivitiesView());
		}

		public void Settings() {
			MainNavigate(new SettingsView());
		}

		public void Logout() {
			_usersManager.Logout();
		}

		/// <summary>
		/// Views are published through the aggregator rather than set on the window, so
		/// MainWindowViewModel.Handle applies them as main content.
		/// </summary>
		void MainNavigate(FrameworkElement content) {
			_messenger.PublishOnUIThread(new MainNavigateMessage(content));
		}

		/// <summary>
		/// Sent with no sender, so the notification control inside the main window is the one that
		/// shows it.
		/// </summary>
		void NotificationError(object content) {
			_messenger.PublishOnUIThread(NotificationMessage.Error(content));
		}

		#region Support

		dravivioRouteManager GetRouteManager() {
			return IoC.Get<dravivioRouteManager>();
		}

		#endregion Support
	}
}
