/*
 * Checks that a TACX route's product is licensed before the route is used. Synchronize starts
 * refreshing the licence list, and CheckLicence waits for that refresh only when the product needs
 * a licence. If no licence is found, it opens the serial key dialog modally and checks again once
 * the dialog closes.
 */
using System;
using alroVel.Route.Rlv;
using alroVel.Synchronization;
using alroVel.Tacx;
using System.Threading.Tasks;
using System.Windows.Media;
using Caliburn.Micro;
using EvriNia.Container;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;

namespace EvriNia.Routes {
	[ContainerObject]
	public class TacxLicencesChecker : IDisposable {

		protected readonly IEventAggregator messenger;
		private readonly dravivioTacxLicencesManager licencesManager;
		private Task<bool> synchronizeTask;

		public TacxLicencesChecker(dravivioTacxLicencesManager licencesManager, IEventAggregator messenger) {
			this.licencesManager = licencesManager;
			this.messenger = messenger;
		}

		public void Synchronize() {
			// The task is stored unawaited so the refresh overlaps other work until CheckLicence
			// needs it.
			synchronizeTask = licencesManager.SynchronizeAsync2();
		}

		public async Task<bool> CheckLicence(TtsRoute ttsRoute) {
			if(!ttsRoute.ProductRequiresLicence) {
				return true;
			}
			// Requires Synchronize to have been called first; the wait runs under the progress
			// overlay.
			await MainProgressHelper.WaitForTask(synchronizeTask, false);
			string product = ttsRoute.Product;
			if (licencesManager.HasLicence(product)) {
				return true;
			}
			ShowSerialKeyDialog(ttsRoute);
			// Checked again after the modal dialog closes, so the result reflects whatever its
			// Confirm added.
			return licencesManager.HasLicence(product);
		}

		public void Dispose() {
			synchronizeTask = null;
		}

		private void ShowSerialKeyDialog(TtsRoute ttsRoute) {
			var view = new TacxLicenceDialogView();
			view.ViewModel.SetData(ttsRoute);
			new InfoWindow() {
				Title = Resources.TacxLicenceDialogTitle,
				MainContent = view,
				Background = UIHelper.GetResource<Brush>("WindowBackgroundBrush"),
				SizeToContent = System.Windows.SizeToContent.Height
			}.ShowDialog();
		}
	}
}
