/*
 * Tracks the training windows so that closing any one of them closes them all. The first Closing
 * is cancelled and turned into CloseAllWindows, which waits 50 ms, sets closing so the windows'
 * own Closing events pass, closes each window and clears the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace EvriNia.Training
{

	public class TrainingWindowsHolder
	{
		protected bool closing;
		protected List<TrainingWindow> windows = new List<TrainingWindow>();

		public virtual void Add(TrainingWindow window)
		{
			window.Closing += Window_Closing;
			window.Closed += Window_Closed;
			windows.Add(window);
		}

		public void Reset()
		{
			windows.Clear();
			closing = false;
		}

		public TrainingWindow FindWindow(object viewOrModel)
		{
			if (viewOrModel == null)
			{
				return null;
			}
			// Matches a window whose content is the given object or whose content's DataContext is
			// that object, so either a view or its view model finds the window.
			return windows.FirstOrDefault(w => w.Content == viewOrModel || (w.Content as FrameworkElement).DataContext == viewOrModel);
		}

		public async void CloseAllWindows()
		{
			await Task.Delay(50);
			closing = true;
			foreach (TrainingWindow window in windows)
			{
				window.Close();
			}
			Reset();
		}

		protected virtual void OnClosing()
		{
			CloseAllWindows();
		}

		protected virtual void UnsubscribeWindow(TrainingWindow window)
		{
			window.Closing -= Window_Closing;
			window.Closed -= Window_Closed;
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (closing) return;
			e.Cancel = true;
			TrainingWindow window = (TrainingWindow)sender;
			OnClosing();
		}

		private void Window_Closed(object sender, EventArgs e)
        {
			UnsubscribeWindow((TrainingWindow) sender);
		}
	}

}
