/*
 * Splash window whose background thread steps through five loading messages, one every 500 ms,
 * filling the progress bar evenly. The thread waits on an event instead of sleeping, so dispatcher
 * shutdown can end it early.
 */
using System.Threading;
using System.Windows;
using System;
using alroVel;

namespace EvriNia.SplashScreen
{
	/// <summary>
	/// Interaction logic for SplashScreen.xaml
	/// </summary>
	public partial class SplashScreen : Window
	{
		readonly Thread updateThread;
		string[] loadingSteps = { EvriNia.SplashScreen.Resources.txtInicialization, EvriNia.SplashScreen.Resources.txtCheckingForUpdates, EvriNia.SplashScreen.Resources.txtCheckingLogin, EvriNia.SplashScreen.Resources.txtLoadingResources, EvriNia.SplashScreen.Resources.txtStartingUp };
		private AutoResetEvent resetEvent = new AutoResetEvent(false);

		public SplashScreen()
		{
			InitializeComponent();

			updateThread = new System.Threading.Thread(UpdateProgress);
			updateThread.Start();

			Loaded += Control_Loaded;
			Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
		}

		private void Control_Loaded(object sender, RoutedEventArgs e)
		{
			var fv = AssemblyInfoHelper.GetAssemblyFileVersion();

			copyrightText.Text = fv.LegalCopyright;
		}

		private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
		{
			resetEvent.Set();

			// Waits at most 100 ms so shutdown is not held up by the thread.
			updateThread.Join(100);
		}

		void UpdateProgress()
		{
			// With five steps each adds 20, so the bar shows 20, 40, 60, 80, 100.
			double progressIncrement = 100.0 / loadingSteps.Length;

			for (int i = 0; i < loadingSteps.Length; i++)
			{
				// True only when shutdown has set the event; a timeout moves on to the next step.
				if (resetEvent.WaitOne(500))
					return;

				Dispatcher.Invoke(new Action(() =>
				{
					progressBar.Value = Math.Ceiling((i + 1) * progressIncrement);
					progressText.Text = loadingSteps[i];
				}));
			}
		}
	}
}
