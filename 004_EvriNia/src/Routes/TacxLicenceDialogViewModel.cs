/*
 * Drives the dialog that asks for a TACX serial key. SetData stores the product and builds the
 * prompt, and the SerialKey setter validates each value before storing it. Confirm sends product
 * and key to the licence manager, closing the hosting window on success or showing a notification
 * on failure. InfoWindow must be set before Confirm or Close is called.
 */
using System;
using System.Text.RegularExpressions;
using Caliburn.Micro;
using EvriNia.Controls;
using EvriNia.Main.BackendErrors;
using EvriNia.Helper;
using alroVel;
using alroVel.Route.Rlv;
using alroVel.Tacx;

namespace EvriNia.Routes {
	public class TacxLicenceDialogViewModel : ViewModelBase {
		//---------------------------------------------------------------------
		// Private attributs
		//---------------------------------------------------------------------
		private readonly dravivioTacxLicencesManager licencesManager;
		/// <summary>
		/// Six groups of five word characters joined by hyphens, e.g.
		/// ABCDE-12345-ABCDE-12345-ABCDE-12345, matching the placeholder shown in MainText.
		/// </summary>
		private Regex serialKeyRegex = new Regex(@"^(\w{5}-){5}\w{5}$");

		//---------------------------------------------------------------------
		// Public attributs
		//---------------------------------------------------------------------
		private string _mainText;
		private string product;
		private string _serialKey;
		private bool _serialKeyValid;


		//---------------------------------------------------------------------
		// Constructor
		//---------------------------------------------------------------------

		public TacxLicenceDialogViewModel(dravivioTacxLicencesManager licencesManager) {
			this.licencesManager = licencesManager;
		}

		//---------------------------------------------------------------------
		// Getter / Setter
		//---------------------------------------------------------------------

		public IInfoWindow InfoWindow { private get; set; }

		public string MainText {
			get { return _mainText; }
			set {
				_mainText = value;
				NotifyOfPropertyChange(nameof(MainText));
			}
		}


		public bool SerialKeyValid {
			get { return _serialKeyValid; }
			set {
				_serialKeyValid = value;
				NotifyOfPropertyChange(nameof(SerialKeyValid));
			}
		}

		public string SerialKey {
			get { return _serialKey; }
			set {
				// Cleared first so that, if either check throws, the key is not stored and the
				// valid flag stays false.
				SerialKeyValid = false;
				Validations.CheckMandatory(value);
				CheckSerialKeyFormat(value);
				_serialKey = value;
				SerialKeyValid = true;
				NotifyOfPropertyChange(nameof(SerialKey));
			}
		}

		//---------------------------------------------------------------------
		// Public methods
		//---------------------------------------------------------------------
		public void SetData(TtsRoute route) {
			// The product is kept for Confirm, which sends it with the key, so SetData must come
			// before Confirm.
			product = route.Product;
			MainText = String.Format(Resources.TacxLicenceDialogText,
				$"{product} - {route.VideoDescription}", "xxxxx-xxxxx-xxxxx-xxxxx-xxxxx-xxxxx");
		}

		//---------------------------------------------------------------------
		// Commands
		//---------------------------------------------------------------------

		public async void Confirm() {
			// The finally block hides the progress on the success path and on the caught backend
			// exception alike.
			InfoWindow.ProgressVisible = true;
			dravivioApiOperationPostTacxLicenceResult result;
			try {
				result = await licencesManager.AddLicence(product, SerialKey);
			} catch (alroVelException e) {
				NotificationError(BackendErrors.Translate(e, Main.BackendErrors.Resources.ServerCommunicationFailed));
				return;
			} finally {
				InfoWindow.ProgressVisible = false;
			}
			// A result that is not a success keeps the dialog open so the user can correct the
			// key.
			if (result.IsSuccess) {
				Close();
				return;
			}
			string error = ErrorMessageForApiResult(result);
			_messenger.PublishOnUIThread(Main.NotificationMessage.Error(error, this));
		}

		public void Close() {
			InfoWindow.Close();
		}

		//---------------------------------------------------------------------
		// Private methods
		//---------------------------------------------------------------------
		private void CheckSerialKeyFormat(string key) {
			if(!serialKeyRegex.IsMatch(key)) {
				Validations.ThrowWrongFormat();
			}
		}

		/// <summary>
		/// Known codes map to localized texts; any other code shows the server's own message.
		/// </summary>
		private string ErrorMessageForApiResult(dravivioApiOperationPostTacxLicenceResult result) {
			switch(result.Code) {
				case "keyInvalid":
					return Resources.TacxLicenceErrKeyInvalid;
				case "keyUsed":
					return Resources.TacxLicenceErrKeyUsed;
				default:
					return result.Message;
			}
		}
	}
}
