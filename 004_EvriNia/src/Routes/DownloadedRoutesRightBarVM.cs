/*
 * Lets the user open a real-life-video route file from disk and, once it loads, navigate to the
 * pre-training screen for it. Each command picks a start folder, either the saved setting or a
 * fallback, and shows a file dialog. It saves the chosen folder back to settings and hands the
 * path to a loader through LoadRlvAsync. That method runs the loader off the UI thread under the
 * main progress overlay and asks for a video when none is attached. TACX files also pass a licence
 * check, and licence synchronization starts before their file dialog opens.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Tacx;
using alroVel.User;
using System;
using System.IO;
using System.Threading.Tasks;
using EvriNia.Settings;
using EvriNia.Routes.PreTraining;
using EvriNia.Controls;
using EvriNia.Main;
using EvriNia.Properties;
using alroVel.Route;
using alroVel.Route.OldModel;
using alroVel.Route.Rlv;

namespace EvriNia.Routes {
	public class DownloadedRoutesRightBarViewModel : ViewModelBase {

		//---------------------------------------------------------------------
		// Private attributs
		//---------------------------------------------------------------------
		private readonly DialogService _dialogService;
		private dravivioUser user;
		private RouteFilterViewModel _routeFilter;



		//---------------------------------------------------------------------
		// Constructor
		//---------------------------------------------------------------------
		public DownloadedRoutesRightBarViewModel(dravivioUsersManager usersManager, dravivioTacxLicencesManager tacxLicencesManager, DialogService dialogService) {
			user = usersManager?.LoggedUser;
			_dialogService = dialogService;
		}



		/// <summary>
		/// Setting a filter forces it into sort-only mode, so assigning null throws
		/// NullReferenceException.
		/// </summary>
		public RouteFilterViewModel RouteFilter {
			get { return _routeFilter; }
			set {
				_routeFilter = value;
				_routeFilter.SortOnly = true;
			}
		}

		//---------------------------------------------------------------------
		// Commands
		//---------------------------------------------------------------------
		public void ShowDownloadManager() {
			// Navigates to the settings view, opened on its download tab.
			_messenger.PublishOnUIThread(new MainNavigateMessage(new SettingsView("tabDownload")));
		}

		public async void RlvTacx() {
			NotificationHide();
			RlvRoute rlvRoute;
			// Disposing the checker at the end of the using block drops its sync task, so the
			// licence check has to finish inside the block.
			using (TacxLicencesChecker tacxLicenceChecker = IoC.Get<TacxLicencesChecker>()) {
				// Starts licence synchronization now so it runs while the user is still picking a
				// file; CheckLicence awaits it later.
				tacxLicenceChecker.Synchronize();

				string fileName = OpenRlvFile("tts", "TACX Film", GetRlvTacxDir());
				if(fileName == null) {
					return;
				}
				Properties.Settings.Default.RlvTacxDir = Path.GetDirectoryName(fileName);
				Properties.Settings.Default.SaveQuietly();

				rlvRoute = await LoadRlvAsync(fileName, RlvLoader.LoadTtsRoute);
				if (rlvRoute == null) {
					return;
				}
				// The TTS loader's route data is cast to TtsRoute, which the licence check reads
				// for the product and whether it needs a licence.
				TtsRoute ttsRoute = (TtsRoute)rlvRoute.Data;
				if (!await tacxLicenceChecker.CheckLicence(ttsRoute)) {
					return;
				}
			}
			// Runs after the checker is disposed, and only when a file was picked, loaded and
			// passed the licence check.
			ShowPretraining(rlvRoute.Route);
		}

		public void RlvDe() {
			NotificationHide();
			string fileName = OpenRlvFile("xml", "RealLifeVideo.de", GetRlvEvriNiaDir());
			if(fileName == null) {
				return;
			}
			Properties.Settings.Default.RlvVtDir = Path.GetDirectoryName(fileName);
			Properties.Settings.Default.SaveQuietly();
			LoadRlvAndShowPretraining(fileName, RlvLoader.LoadRlvDeXmlRoute);
		}

		public void RlvBikeLab() {
			NotificationHide();
			string fileName = OpenRlvFile("xml", "BikeLabVideo.it", GetRlvEvriNiaDir());
			if(fileName == null) {
				return;
			}
			Properties.Settings.Default.RlvVtDir = Path.GetDirectoryName(fileName);
			Properties.Settings.Default.SaveQuietly();
			LoadRlvAndShowPretraining(fileName, RlvLoader.LoadBikeLabRlvRoute);

		}


		/// <summary>
		/// Accepts every supported extension in one filter and loads with LoadAnyRlv; a remembered
		/// folder that no longer exists is passed to the dialog as null.
		/// </summary>
		public void RlvOther() {
			string dir = Properties.Settings.Default.RlvOtherDir;
			if (!Directory.Exists(dir)) {
				dir = null;
			}
			string fileName = _dialogService.OpenFileDialog(
				String.Format("{0}|*.rlv;*.tts;*.pgmf;*.xml",
				Resources.txtRealLifeVideoOther), dir, null);
			if(fileName == null) {
				return;
			}
			Properties.Settings.Default.RlvOtherDir = Path.GetDirectoryName(fileName);
			Properties.Settings.Default.SaveQuietly();
			LoadRlvAndShowPretraining(fileName, RlvLoader.LoadAnyRlv);
		}

		/// <summary>
		/// When the saved folder is missing, falls back to an RLV folder beside the editor
		/// directory, e.g. EditorDirectory C:\Data\Editor gives C:\Data\RLV.
		/// </summary>
		private static string GetRlvEvriNiaDir() {
			string dir = Properties.Settings.Default.RlvVtDir;
			if (Directory.Exists(dir)) {
				return dir;
			}
			return Path.Combine(Path.GetDirectoryName(EditorRouteManager.EditorDirectory), "RLV");
		}

		private static string GetRlvTacxDir() {
			string dir = Properties.Settings.Default.RlvTacxDir;
			if (Directory.Exists(dir)) {
				return dir;
			}
			dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tacx\\TrainerSoftware\\Videos");
			// Walks up from Tacx\TrainerSoftware\Videos to at most Tacx; null means none of the
			// three levels exists under the common application data folder.
			if(DirExists(ref dir, 2) < 0) {
				return null;
			}
			return dir;
		}

		/// <summary>
		/// Climbs at most keeped parent levels from path until a folder exists, updating path in
		/// place, and returns the levels left unused, or -1 when even the last candidate is
		/// missing. Example with keeped 2 and path A\B\C where only A\B exists: C is missing, so
		/// path becomes A\B and keeped becomes 1; A\B exists, the loop stops and 1 is returned. If
		/// A is missing too, path ends at A and -1 is returned.
		/// </summary>
		private static int DirExists(ref string path, int keeped) {
			while(keeped >= 0 && !Directory.Exists(path)) {
				if(keeped > 0) {
					path = Path.GetDirectoryName(path);
				}
				--keeped;
			}
			return keeped;
		}

		/// <summary>
		/// Builds a single-entry filter such as "TACX Film|*.tts" and a title from the resource
		/// format filled with the type name.
		/// </summary>
		public string OpenRlvFile(string extension, string rlvType, string dir) {
			return _dialogService.OpenFileDialog(
				String.Format("{0}|*.{1}", rlvType, extension),
				String.Format(Resources.txtRealLifeVideoFileDialogTitle, rlvType),
				dir
			);
		}

		private async void LoadRlvAndShowPretraining(string fileName, Func<string, RlvRoute> loadFunc) {
			RlvRoute rlvRoute = await LoadRlvAsync(fileName, loadFunc);
			if(rlvRoute == null) {
				return;
			}
			ShowPretraining(rlvRoute.Route);
		}

		/// <summary>
		/// Returns null after an error notification when the loader yields nothing or the route has
		/// neither video nor GPS; a null file name returns null without any notification.
		/// </summary>
		private async Task<RlvRoute> LoadRlvAsync(string fileName, Func<string, RlvRoute> loadFunc) {
			if(fileName == null) {
				return null;
			}
			RlvRoute rlvRoute = null;
			
			// The finally block hides the overlay even if the loader throws, and the exception
			// then reaches the caller.
			_messenger.PublishOnUIThread(MainProgressMessage.Show);
			try {
				rlvRoute = await Task.Run(() => { return loadFunc(fileName); });
			} finally {
				_messenger.PublishOnUIThread(MainProgressMessage.Hide);
			}
			if (rlvRoute == null) {
				NotificationError(String.Format(Resources.errRealLifeVideoFormat, fileName));
				return null;
			}
			dravivioRouteOverview overview = rlvRoute.Route.OverView;
			if (!overview.HasVideo) {
				// Suggests a video with the same base name, e.g. ride.xml becomes ride.avi;
				// cancelling keeps the route without video, which is still accepted if it has GPS.
				string videoFileName = Path.ChangeExtension(Path.GetFileName(fileName), "avi");
				fileName = _dialogService.OpenVideoDialog(videoFileName);
				if (fileName != null) {
					overview.FillLocalVideo(new FileInfo(fileName));
				}
			}
			if (!overview.HasVideo && !overview.HasGps) {
				NotificationError(Resources.errRouteNoGpsNoVideo);
				return null;
			}
			return rlvRoute;
		}


		private void ShowPretraining(dravivioRoute route) {
			_messenger.PublishOnUIThread(new MainNavigateMessage(new PretrainingView(route)));
		}

	}
}
