/*
 * Startup window that, once loaded, shows a splash unless the ini turns it off, then creates and
 * shows the main window, closes the splash and closes itself. The splash runs on its own STA
 * thread with its own dispatcher loop, so it keeps responding while the main window is built here.
 */
using System;
using System.Threading;
using System.Windows;
using EvriNia.Main;
using EvriNia.Properties;
using System.Windows.Threading;

namespace EvriNia.SplashScreen
{
	/// <summary>
	/// Interaction logic for BlankScreen.xaml
	/// </summary>
	public partial class BlankScreen : Window
	{
		private SplashScreen splash;
		private Dispatcher splashThreadDispatcher;

		public BlankScreen()
		{
			InitializeComponent();
			Loaded += BlankScreen_Loaded;
		}

		private void BlankScreen_Loaded(object sender, RoutedEventArgs e)
		{
			bool showSplash = !SydenorIni.NoSplash;

			if (showSplash)
				ShowSplash();

			MainWindow window = new MainWindow();
			window.Show();

			if (showSplash)
				CloseSplash();

			Close();
		}

		private void ShowSplash()
		{
			Thread splashThread = new Thread(new ThreadStart(() =>
			{
				splashThreadDispatcher = Dispatcher.CurrentDispatcher;

				SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(splashThreadDispatcher));

				splash = new SplashScreen();
				splash.Closed += (s, ev) =>
				{
					// Shutting down this dispatcher lets Dispatcher.Run return and the splash
					// thread end.
					splashThreadDispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
				};

				splash.Show();

				Dispatcher.Run();
			}));

			splashThread.SetApartmentState(ApartmentState.STA);
			splashThread.IsBackground = true;

			splashThread.Start();
		}

		private void CloseSplash()
		{
			// The dispatcher is set on the splash thread, so it can still be null if that thread
			// has not got that far yet.
			if (splashThreadDispatcher != null)
			{
				splashThreadDispatcher.BeginInvoke(new Action(() =>
				{
					splash.Close();
				}));
			}
		}
	}
}
