/*
 * Wraps Windows Forms file and folder pickers and the app's own InfoDialog and FatalDialog in
 * modal calls that return plain values. File pickers build a localized filter and title, then
 * funnel into OpenFileDialogInner, which returns the chosen path or null on cancel. Message
 * dialogs set Message and an optional title, show modally, and report the chosen button where
 * there is one.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using alroVel;
using EvriNia.Controls.Dialog;
using EvriNia.Properties;

namespace EvriNia.Controls
{
	public class DialogService
	{
		#region Constants
		private const string IMAGE_EXTENSIONS = "*.png;*.jpg;*.jpeg;*.gif";
		private const string VIDEO_EXTENSIONS = "*.avi;*.wmv;*.mp4;*.mkv;*.flv;*.mov;*.mpeg";
		private const string EXE_EXTENSIONS = "*.exe;*.bat";
		#endregion

		#region Public methods
		public string OpenImageDialog()
		{
			var filter = $"{Resources.dlgFilterImageFiles}|{IMAGE_EXTENSIONS}|{Resources.dlgFilterAllFiles}|*.*";
			var title = Resources.dlgChooseImageFile;
			return OpenFileDialogInner(filter, title);
		}

		public string OpenVideoDialog(string fileName = null)
		{
			var filter = $"{Resources.dlgFilterVideoFiles}|{VIDEO_EXTENSIONS}|{Resources.dlgFilterAllFiles}|*.*";
            var title = Resources.dlgChooseVideoFile;
			return OpenFileDialogInner(filter, title, fileName: fileName);
		}

		public string OpenExeDialog()
		{
			var filter = $"{Resources.dlgFilterExeFiles}|{EXE_EXTENSIONS}|{Resources.dlgFilterAllFiles}|*.*";
			var title = Resources.dlgChooseExeFile;
			return OpenFileDialogInner(filter, title);
		}

		/// <summary>
		/// Appends an all-files entry unless the filter already ends with "*.*". For example,
		/// "Text|*.txt" becomes "Text|*.txt|" plus the localized all-files label and "|*.*", while
		/// a null or empty filter becomes just that entry with no leading pipe.
		/// </summary>
		public string OpenFileDialog(string filter, string title = null, string initialDirectory = null)
		{
			filter = StringHelper.NullToEmpty(filter);
			if(!filter.EndsWith("*.*"))
			{
				if (filter.Length > 0 && !filter.EndsWith("|"))
					filter += '|';
				filter = filter + Resources.dlgFilterAllFiles + "|*.*";
			}
			if (string.IsNullOrEmpty(title))
				title = Resources.dlgChooseFile;
			return OpenFileDialogInner(filter, title, initialDirectory);
		}

		public string OpenFolderDialog(string initialDirectory = null)
		{
			using (var dlg = new FolderBrowserDialog())
			{
				dlg.SelectedPath = initialDirectory;

				var result = dlg.ShowDialog();
				if (result == DialogResult.OK)
				{
					return dlg.SelectedPath;
				}
			}
			// Any result other than OK, such as Cancel, ends here with null.
			return null;
		}

        public void ShowOkDialog(object message, string title = null)
		{
			var dlg = new InfoDialog("OK") { Message = message };
			if (!string.IsNullOrEmpty(title)) dlg.Title = title;
			dlg.ShowDialog();
        }

        public bool ShowYesNoDialog(object message, string title = null)
		{
            var yesButton = Properties.Resources.btnYes;
            var dlg = new InfoDialog(yesButton, Properties.Resources.btnNo) { Message = message };
            if (!string.IsNullOrEmpty(title)) dlg.Title = title;
			var result = dlg.ShowDialogWithResult();
			// True only when the returned value equals the Yes caption string; any other returned
			// value gives false.
			return yesButton.Equals(result);
        }

		public string ShowMessageDialog(string[] buttons, object message, string title = null)
		{
			var dlg = new InfoDialog(buttons) { Message = message };
			if (!string.IsNullOrEmpty(title)) dlg.Title = title;
			var result = (string)dlg.ShowDialogWithResult();
			return result;
		}

		public void ShowFatalDialog(object message, string title = null, bool continueVisible = true)
		{
			var dlg = new FatalDialog() { Message = message };
			if (!string.IsNullOrEmpty(title)) dlg.Title = title;
			dlg.ContinueVisible = continueVisible;
			dlg.ShowDialog();
		}
		#endregion Public methods

		#region Private methods
		private static string OpenFileDialogInner(string filter, string title, string initialDirectory = null, string fileName = null)
		{
			using (var dlg = new OpenFileDialog())
			{
				dlg.CheckFileExists = true;
				dlg.Filter = filter;
				dlg.Title = title;
				dlg.InitialDirectory = initialDirectory;
				dlg.FileName = fileName;
				// The timer is started before ShowDialog blocks. A Windows Forms timer ticks
				// through the message loop that the modal dialog keeps running, so its single tick
				// fires while the dialog is open.
				if (!string.IsNullOrEmpty(fileName))
					OpenFileDialogLongNameHack().Start();

				var result = dlg.ShowDialog();
				if (result == DialogResult.OK)
				{
					return dlg.FileName;
				}
			}
			return null;
		}

		private static Timer OpenFileDialogLongNameHack()
		{
		// On some machines (Aero Snap overflowed) the file box is too small to contain a full file name.
		// To avoid this, select all text so the user can delete it as an alternative
			var timer = new Timer();
			timer.Interval = 100;
			timer.Tick += (s, e) =>
			{
				// HOME then Shift+END selects from the start to the end of the text in the focused
				// field, and stopping the timer here makes it run only once.
				SendKeys.SendWait("{HOME}+{END}");
				timer.Stop();
			};
			return timer;
		}
		#endregion
	}
}
