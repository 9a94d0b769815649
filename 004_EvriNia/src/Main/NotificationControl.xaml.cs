/*
 * Provides a banner control and its message type for showing info, warning or error notices.
 * Messages are published through the event aggregator and every subscribed NotificationControl
 * receives them; a control that decides the message belongs to it shows it and marks it handled,
 * so the others skip it. Ownership is decided from the sender's visual: a control inside the
 * sender, or else the nearest control found while walking up the sender's parents and window
 * owners. Permanent messages survive non-permanent hide requests, and a None-level message means
 * hide.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Caliburn.Micro;
using alroVel;
using EvriNia.Properties;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;

namespace EvriNia.Main {
	public partial class NotificationControl : UserControl, IHandle<NotificationMessage> {

		#region Static

		public enum Level {
			None,
			Info,
			Warn,
			Error
		}

		#endregion

		readonly IEventAggregator _messenger;

		/// <summary>
		/// In the designer it returns before touching IoC, leaving the control unsubscribed.
		/// </summary>
		public NotificationControl() {
			// init
			InitializeComponent();

			// no more
			if (DesignerProperties.GetIsInDesignMode(this))
				return;

			// services
			_messenger = IoC.Get<IEventAggregator>();

			// we get subscribed/unsubscribed here when control is loaded/unloaded
			_messenger.Subscribe(this);
			Loaded += NotificationControl_Loaded;
			Unloaded += NotificationControl_Unloaded;
		}

		private void NotificationControl_Loaded(object sender, RoutedEventArgs e) {
			_messenger.Subscribe(this);
		}

		private void NotificationControl_Unloaded(object sender, RoutedEventArgs e) {
			_messenger.Unsubscribe(this);
		}

		/// <summary>
		/// The close button hides permanently, so even a permanent message is removed.
		/// </summary>
		private void btnClose_Click(object sender, RoutedEventArgs e) {
			Hide(true);
		}

		/// <summary>
		/// A null sender targets the control in the main window, or any control when there is no
		/// main window. Example: for a sender inside a dialog owned by the main window, parents are
		/// walked up to the dialog and then the main window; the first ancestor whose subtree holds
		/// a NotificationControl decides, and only that control returns true.
		/// </summary>
		private bool CanDisplayHere(DependencyObject sender) {
			// no sender?
			if (sender == null) {
				// this is due to no sender
				// no window (?)
				if (Application.Current.MainWindow == null)
					return true;
				return this.IsDescendantOf(Application.Current.MainWindow);
			}

			// descendant?
			if (this.IsDescendantOf(sender))
				return true;

			// go up to parents and find the root owning notification control
			foreach (DependencyObject parent in ReadParents(sender)) {
				NotificationControl nc = FindNotificationControl(parent);
				if (nc != null) {
					// found notification control; 'this' is display here if this control == found control
					return nc == this;
				}
			}
			return false;
		}

		// get [sender] and all its parents in flat
		private IEnumerable<DependencyObject> ReadParents(DependencyObject obj) {
			// Windows have no visual parent, so the walk continues through Owner; the sender
			// itself is not yielded.
			while (obj != null) {
				// in Window.Owner is parent set
				if (obj is Window)
					obj = ((Window)obj).Owner;
				else
					obj = VisualTreeHelper.GetParent(obj);

				if (obj != null)
					yield return obj;
			}
		}

		// return first notification control or null
		private NotificationControl FindNotificationControl(DependencyObject parent) {
			// Depth-first search that checks each child before its descendants and returns the
			// first control met.
			for (int count = VisualTreeHelper.GetChildrenCount(parent), index = 0; index < count; index++) {
				DependencyObject child = VisualTreeHelper.GetChild(parent, index);
				if (child is NotificationControl)
					return (NotificationControl)child;
				NotificationControl NC = FindNotificationControl(child);
				if (NC != null)
					return NC;
			}
			return null;
		}

		/// <summary>
		/// Returns the holder from the first active window implementing IHasNotificationControl, or
		/// null when none qualifies.
		/// </summary>
		public static object FindActiveNotificationControlHolder() {
			return Application.Current.Windows.OfType<Window>().Where(w => w.IsActive).OfType<IHasNotificationControl>().FirstOrDefault()?.GetNotificationControlHolder();
		}

		public void Show(NotificationMessage message) {
			if (message.Level == Level.None) {
				// delegate hide
				Hide(message.Permanent);
			}
			else {
				// create and set content
				_message = message;
				// Content is resolved at show time, so a Func<object> content is evaluated here.
				content.Content = _message.GetContent();

				// SHOW!
				Visibility = Visibility.Visible;

				// read background
				string backcolor = null;
				// Maps each level to a brush resource key; None never reaches here because it is
				// handled as a hide above.
				switch (message.Level) {
					case Level.Info: backcolor = "VTBlueBrush"; break;
					case Level.Warn: backcolor = "VTYellowBrush"; break;
					case Level.Error: backcolor = "VTRedBrush"; break;
					default: throw new InvalidEnumArgumentException("Unknown level=" + message.Level);
				}
				this.Background = FindResource(backcolor) as Brush;
			}
		}

		/// <summary>
		/// A non-permanent hide leaves a permanent message in place; a permanent hide clears any
		/// message.
		/// </summary>
		public void Hide(bool permanent) {
			if (!permanent && _message != null && _message.Permanent)
				return;

			_message = null;
			content.Content = null;
			Visibility = Visibility.Collapsed;
		}
		NotificationMessage _message;

		/// <summary>
		/// Skipping handled messages and marking shown ones stops a second control from showing the
		/// same message.
		/// </summary>
		public void Handle(NotificationMessage message) {
			if (message.Handled)
				return;
			if (!CanDisplayHere(message.Sender))
				return;

			Show(message);

			message.Handled = true;
		}
	}

	/// <summary>
	/// Immutable except Handled; the sender is turned into a Visual at construction so controls can
	/// locate it in the visual tree.
	/// </summary>
	public class NotificationMessage {
		private readonly NotificationControl.Level _level;
		private readonly object _content;
		private readonly bool _permanent;
		private readonly Visual _sender;

		static public NotificationMessage Info(object content, object sender = null, bool permanent = false) {
			return new NotificationMessage(NotificationControl.Level.Info, content, sender, permanent);
		}

		static public NotificationMessage Warn(object content, object sender = null, bool permanent = false) {
			return new NotificationMessage(NotificationControl.Level.Warn, content, sender, permanent);
		}

		static public NotificationMessage Error(object content, object sender = null, bool permanent = false) {
			return new NotificationMessage(NotificationControl.Level.Error, content, sender, permanent);
		}

		/// <summary>
		/// Defaults to permanent, so it also clears permanent messages unless told otherwise.
		/// </summary>
		static public NotificationMessage Hide(object sender = null, bool permanent = true) {
			return new NotificationMessage(NotificationControl.Level.None, null, sender, permanent);
		}

		/// <summary>
		/// A Visual is used directly and an IViewAware gives its view; anything else, or a view
		/// that is not a Visual, is logged and becomes null, which routes the message to the main
		/// window's control.
		/// </summary>
		private static Visual GetVisual(object sender) {
			if (sender == null)
				return null;
			Visual visual = sender as Visual;
			if (visual != null)
				return visual;
			var viewAware = sender as IViewAware;
			if (viewAware != null) {
				visual = viewAware.GetView() as Visual;
				if (visual != null)
					return visual;
				dravivioLogger.GetLogger(typeof(NotificationMessage)).Error(string.Format("IViewAware '{0}' does not provide its view.", sender.GetType()));
				return null;
			}
			dravivioLogger.GetLogger(typeof(NotificationMessage)).Error(string.Format("Cannot process sender type: {0}", sender.GetType()));
			return null;
		}

		public NotificationMessage(NotificationControl.Level level, object content, object sender, bool permanent = false) {
			_level = level;
			_content = content;
			_permanent = permanent;
			_sender = GetVisual(sender);
		}

		public NotificationControl.Level Level {
			get { return _level; }
		}

		public bool Permanent {
			get { return _permanent; }
		}

		public Visual Sender {
			get { return _sender; }
		}

		public bool Handled { get; set; }

		/// <summary>
		/// A Func&lt;object&gt; is invoked on each call, so content can be built lazily; any other
		/// value is returned as is.
		/// </summary>
		public object GetContent() {
			Func<object> content;
			if ((content = _content as Func<object>) != null)
				return content();
			return _content;
		}
	}
}
