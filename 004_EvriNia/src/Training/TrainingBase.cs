/*
 * Base control for training views that hides the mouse cursor after it stays still over the
 * control. A 20-second DispatcherTimer runs while the control is loaded; its tick hides the cursor
 * if the pointer is over the control, and any mouse move shows the cursor again.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace EvriNia.Training
{
	public class TrainingBase : UserControl
	{
		private const double CURSOR_IDLE_TIME = 20;
		private readonly DispatcherTimer mouseTimer;

		public TrainingBase()
		{
			Unloaded += TrainingBase_Unloaded;
			Loaded += TrainingBase_Loaded;

			mouseTimer = new DispatcherTimer();
			mouseTimer.Tick += MouseTimer_Tick;
			mouseTimer.Interval = TimeSpan.FromSeconds(CURSOR_IDLE_TIME);
		}

		public TrainingViewModelBase ViewModelBase
		{
			get
			{
				return this.DataContext as TrainingViewModelBase;
			}
		}

		private void TrainingBase_Loaded(object sender, RoutedEventArgs e)
		{
			this.MouseMove += TrainingBase_MouseMove;
			mouseTimer.Start();
		}

		private void TrainingBase_Unloaded(object sender, RoutedEventArgs e)
		{
			mouseTimer.Stop();
			this.MouseMove -= TrainingBase_MouseMove;
			// Mouse.OverrideCursor applies to the whole application, so it is cleared here to
			// avoid leaving the cursor hidden after the view goes away.
			Mouse.OverrideCursor = null;
		}

		private void MouseTimer_Tick(object sender, EventArgs e)
		{
			if (this.IsMouseOver)
			{
				Mouse.OverrideCursor = Cursors.None;
				mouseTimer.Stop();
			}
		}

		private void TrainingBase_MouseMove(object sender, MouseEventArgs e)
		{
			Mouse.OverrideCursor = null;
			mouseTimer.Start();
		}
	}
}
