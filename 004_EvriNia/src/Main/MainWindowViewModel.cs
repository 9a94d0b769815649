/*
 * Drives the main window: it owns the current main content and derives from it the window config,
 * the right bar, the progress state and a go-back action that returns to the previous content with
 * its scroll offsets. Navigation arrives as event aggregator messages or from internal calls, and
 * all of it goes through the MainContent setter. Loaded must be called once the view is up; it
 * hooks logged-user changes, restores a remembered user from settings and otherwise shows the
 * login screen. Each user change also rebuilds the window title and re-evaluates the offline
 * subscription notice.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Reflection;
using Caliburn.Micro;
using log4net;
using alroVel;
using alroVel.Synchronization;
using alroVel.User;
using alroVel.User.Subscription;
using EvriNia.Login;
using EvriNia.Workouts;
using EvriNia.RightBar;
using EvriNia.Dashboard;
using EvriNia.Controls;
using EvriNia.Settings;
using EvriNia.Properties;
using alroVel.Logging;

namespace EvriNia.Main {
	public class MainWindowViewModel : ViewAware, IHandle<MainNavigateMessage>, IHandle<MainProgressMessage>, IHandle<EnableRightBarMessage> {

		/// <summary>
		/// Tracks the current scroll position; it is saved into the go-back action of new content
		/// and reset on every content change.
		/// </summary>
		public ScrollBarOffsetViewModel ScrollBarOffset { get; set; } = new ScrollBarOffsetViewModel();

		/// <summary>
		/// Subscription of the logged user, watched through PropertyChanged so the title and notice
		/// follow it; replaced on each user change.
		/// </summary>
		dravivioUserSubscription _subscription;

		string _title;
		object _mainContent;
		MainWindowConfig _mainWindowConfig;

		bool _progressVisibility;
		bool _progressFullVisibility;

		object _rightBarContent;
		ScrollBarConfig _rightBarConfig;

		readonly dravivioUsersManager _usersManager;
		readonly TrackerService _trackerService;
		readonly IEventAggregator _messenger;
		readonly FirstLoginActionsService _firstLoginActionsService;

		/// <summary>
		/// Starts with default window and right bar configs; services come from the IoC container,
		/// and subscribing registers the three Handle methods with the aggregator.
		/// </summary>
		public MainWindowViewModel() {
			_mainWindowConfig = MainWindowConfig.Default;
			_rightBarConfig = ScrollBarConfig.Default;

			// services
			_usersManager = IoC.Get<dravivioUsersManager>();
			_trackerService = IoC.Get<TrackerService>();
			_messenger = IoC.Get<IEventAggregator>();
			_firstLoginActionsService = IoC.Get<FirstLoginActionsService>();

			// suscription
			_messenger.Subscribe(this);
		}

		public string Title {
			get { return _title; }
			set {
				_title = value;
				NotifyOfPropertyChange("Title");
			}
		}

		static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());

		/// <summary>
		/// Setting new content runs a fixed sequence: config first, so RightBarContent sees the new
		/// FullContent flag; then progress reset, right bar, go-back wiring, scroll reset,
		/// notification hide and screen tracking. Assigning the same reference returns early and
		/// does nothing.
		/// </summary>
		public object MainContent {
			get { return _mainContent; }
			set {
				if (_mainContent == value)
					return;
				// Kept so a go-back action created below can return to it.
				object prevContent = _mainContent;
				_mainContent = value;
				log.Info("MainContent type=" + _mainContent?.GetType());

				// main window config
				Config = GetMainContentConfig(_mainContent);

				NotifyOfPropertyChange("MainContent");

				// reset
				ProgressVisibility = ProgressFullVisibility = false;

				// right bar
				var uc = _mainContent as IHasRightBar;
				object rc = uc == null ? null : uc.RightBar;
				RightBarContent = rc;

				// reset right bar enabled
				RightBarEnabled = true;

				// set go back action ** using 2 way service locator
				var goBackBindModel = _mainContent as ICanGoBack;
				if (goBackBindModel == null && _mainContent is FrameworkElement) {
					goBackBindModel = VTBind.GetBindModel((FrameworkElement)_mainContent) as ICanGoBack;
				}
				if (goBackBindModel != null) {
					// An existing action is kept, so its return target is not overwritten; only
					// its scroll offsets are refreshed.
					if (goBackBindModel.GoBackAction == null) {
						goBackBindModel.GoBackAction = new GoBackAction(prevContent, DoGoBack);
					}
					// Runs before Reset below, so the action stores the offsets of the screen
					// being left.
					ScrollBarOffset.SaveInto(goBackBindModel.GoBackAction);
				}

				// scroll bar offset
				ScrollBarOffset.Reset();

				// hide notification
				_messenger.PublishOnUIThread(NotificationMessage.Hide(this, false));

				if (_mainContent != null) {
					_trackerService.TrackScreenView(_mainContent.GetType());
				}
			}
		}

		/// <summary>
		/// Falls back to MainWindowConfig.Default when content lacks the config interface or
		/// returns a null config.
		/// </summary>
		private static MainWindowConfig GetMainContentConfig(object content) {
			var hasConfig = content as IHasMainWindowConfig;
			if (hasConfig == null)
				return MainWindowConfig.Default;
			return hasConfig.MainWindowConfig ?? MainWindowConfig.Default;
		}

		public MainWindowConfig Config {
			get { return _mainWindowConfig; }
			set {
				if (_mainWindowConfig == value)
					return;
				_mainWindowConfig = value;
				NotifyOfPropertyChange("Config");
			}
		}

		public bool ProgressVisibility {
			get { return _progressVisibility; }
			set {
				if (_progressVisibility == value)
					return;
				_progressVisibility = value;
				NotifyOfPropertyChange("ProgressVisibility");
			}
		}

		public bool ProgressFullVisibility {
			get { return _progressFullVisibility; }
			set {
				if (_progressFullVisibility == value)
					return;
				_progressFullVisibility = value;
				NotifyOfPropertyChange("ProgressFullVisibility");
			}
		}

		public object RightBarContent {
			get { return _rightBarContent; }
			set {
				// Null is replaced by the default RightBarView only when the current config is not
				// full-content and a user is logged in; otherwise null is stored.
				if (value == null && !Config.FullContent && _usersManager.LoggedUser != null) {
					value = new RightBarView();
				}
				_rightBarContent = value;
				// Derived from the stored value after the substitution, so the default view gets
				// its own config.
				RightBarConfig = ScrollBarConfig.GetScrollBarConfig(_rightBarContent);
				NotifyOfPropertyChange("RightBarContent");
			}
		}

		public ScrollBarConfig RightBarConfig {
			get { return _rightBarConfig; }
			set {
				if (_rightBarConfig == value)
					return;
				_rightBarConfig = value;
				NotifyOfPropertyChange("RightBarConfig");
			}
		}

		bool _rightBarEnabled = true;
		public bool RightBarEnabled {
			get { return _rightBarEnabled; }
			set {
				if (_rightBarEnabled == value)
					return;
				_rightBarEnabled = value;
				NotifyOfPropertyChange("RightBarEnabled");
			}
		}

		/// <summary>
		/// The handler is attached before CheckLoggedUser, so any LoggedUserChanged raised while
		/// restoring the user is handled.
		/// </summary>
		public void Loaded() {
			_usersManager.LoggedUserChanged += UserManaged_LoggedUserChanged;

			// has user stored?
			CheckLoggedUser();

			// show login if no user logged
			if (_usersManager.LoggedUser == null) {
				ShowLoginControl();
			}

			#region notifications
			// startup notificatins
			dravivioApplicationBackend.LastInstance.PublishStartupMessages();
			#endregion
		}

		/// <summary>
		/// Ignores drops already handled; for file drops only the first file is passed on, and the
		/// event counts as handled only if it was a workout import file.
		/// </summary>
		public void Drop(DragEventArgs e) {
			if (e.Handled)
				return;

			if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
				string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
				e.Handled = FileDrop(files[0]);
			}
		}

		/// <summary>
		/// On logout the saved id is cleared and login shown; on login the id is saved only when
		/// RememberMe is set, so CheckLoggedUser restores only those users at the next start.
		/// </summary>
		void UserManaged_LoggedUserChanged(dravivioUser oldUser, dravivioUser newUser) {
			log.Info("UserManaged_LoggedUserChanged oldId=" + dravivioSynchronizationIdObject.GetIdOrNull(oldUser) + " newId= " + dravivioSynchronizationIdObject.GetIdOrNull(newUser));
			_trackerService.SetUserId(newUser?.Id);

			if (newUser == null) {
				SaveLoggedUserId(null);
				ShowLoginControl();
			}
			else {
				SaveLoggedUserId(newUser.RememberMe ? ((dravivioSynchronizationIdObject)newUser).Id : (int?)null);
				ShowAfterLogin();
			}

			// when login is OK, user gets its subscription, so we need to update title
			if (_subscription != null)
				_subscription.PropertyChanged -= Subscription_PropertyChanged;
			_subscription = newUser == null ? null : newUser.Subscription;
			if (_subscription != null)
				_subscription.PropertyChanged += Subscription_PropertyChanged;
			CreateTitle();

			// Clearing the last message lets the offline notice show again for the new user even
			// when the text is the same.
			lastNotifySubscriptionMessage = null;
			NotifySubscription();
		}

		private void Subscription_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			CreateTitle();
			NotifySubscription();
		}

		void ShowLoginControl() {
			MainContent = new LoginScreenView();
		}

		/// <summary>
		/// Uses a destination queued by the first-login service if there is one, else the
		/// dashboard.
		/// </summary>
		void ShowAfterLogin() {
			var dest = _firstLoginActionsService.GetAndResetMainContent();
			dest = dest ?? new DashboardView();
			MainContent = dest;
		}

		/// <summary>
		/// Restores the user whose id was saved in settings; a missing id or an unknown user leaves
		/// LoggedUser unchanged.
		/// </summary>
		void CheckLoggedUser() {
			int? userId = Properties.Settings.Default.LoggedUserId;

			// test if there is any User id stored in settings
			if (!userId.HasValue) {
				return;
			}

			// search for user
			dravivioUser user = _usersManager.GetUserById(userId.Value);
			if (user == null) {
				log.Warn(string.Format("LoggedUserId {0} has not been found among users on local machine.", userId));
				return;
			}

			// apply
			_usersManager.LoggedUser = user;
		}

		void SaveLoggedUserId(int? id) {
			Properties.Settings.Default.LoggedUserId = id;
			Properties.Settings.Default.SaveQuietly();
		}

		/// <summary>
		/// Example: a subtitle "X" gives the resource title followed by " (X)"; a null subtitle
		/// leaves the plain resource title.
		/// </summary>
		void CreateTitle() {
			string title = Properties.Resources.txtWindowTitle;
			string subTitle = SubscriptionViewModel.CreateMainWindowSubscriptionTitle(_subscription);
			if (subTitle != null)
				title = title + " (" + subTitle + ")";
			Title = title;
		}

		string lastNotifySubscriptionMessage;
		/// <summary>
		/// Publishes only when the message differs from the last one, so repeated subscription
		/// property changes don't re-show the same notice; a null message publishes nothing but
		/// still resets the memory.
		/// </summary>
		private void NotifySubscription() {
			var message = CreateNotifySubscriptionMessage();
			if (message != null && message != lastNotifySubscriptionMessage) {
				_messenger.PublishOnUIThread(NotificationMessage.Info(message, this, true));
			}
			lastNotifySubscriptionMessage = message;
		}

		/// <summary>
		/// Only the IsOfflineAndUpdateApi state produces a message; every other case returns null.
		/// </summary>
		private string CreateNotifySubscriptionMessage() {
			if (_subscription == null)
				return null;
			if (_subscription.IsOfflineAndUpdateApi)
				return Settings.Resources.txtSubscriptionOffline;
			return null;
		}

		bool FileDrop(string file) {
			if (CommandLineParser.IsWorkoutImportFile(file)) {
				IoC.Get<WorkoutImportStarter>().ShowWorkoutImport(file);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Callback stored in GoBackAction; the MainContent setter resets scrolling, so offsets
		/// must be loaded afterwards.
		/// </summary>
		private void DoGoBack(GoBackAction gbAction) {
			// go back
			MainContent = gbAction.GoBackContent;

			// restore scrolling
			ScrollBarOffset.LoadFrom(gbAction);
		}

		public void Handle(MainNavigateMessage message) {
			MainContent = message.Content;
		}

		/// <summary>
		/// The FullContent flag picks which of the two indicators the visibility applies to.
		/// </summary>
		public void Handle(MainProgressMessage message) {
			if (message.FullContent)
				ProgressFullVisibility = message.IsVisible;
			else
				ProgressVisibility = message.IsVisible;
		}

		public void Handle(EnableRightBarMessage message) {
			RightBarEnabled = message.IsEnabled;
		}
	}
}
