/*
 * Observable settings for the main window's layout: which scroll bars show and whether content
 * fills the window. Each setter ignores an unchanged value and otherwise raises a change
 * notification by property name. GetScrollBarConfig lets a content object carry its own scroll-bar
 * settings and falls back to a fresh default with both bars on.
 */
using System;
using Caliburn.Micro;

namespace EvriNia.Main {
	public class ScrollBarConfig : PropertyChangedBase {
		static public ScrollBarConfig Default {
			// A new instance on every read, so changes to a returned default never reach later
			// callers.
			get { return new ScrollBarConfig(); }
		}

		public static ScrollBarConfig GetScrollBarConfig(object content) {
			var hasConfig = content as IHasScrollBarConfig;
			if (hasConfig == null)
				return Default;
			// Content implementing the interface but returning null also gets the default.
			return hasConfig.ScrollBarConfig ?? Default;
		}

		public ScrollBarConfig() {
			_horizontalScrollBar = true;
			_verticalScrollBar = true;
		}

		bool _horizontalScrollBar;
		public bool HorizontalScrollBar {
			get { return _horizontalScrollBar; }
			set {
				if (_horizontalScrollBar == value)
					return;
				_horizontalScrollBar = value;
				NotifyOfPropertyChange("HorizontalScrollBar");
			}
		}

		bool _verticalScrollBar;
		public bool VerticalScrollBar {
			get { return _verticalScrollBar; }
			set {
				if (_verticalScrollBar == value)
					return;
				_verticalScrollBar = value;
				NotifyOfPropertyChange("VerticalScrollBar");
			}
		}
	}

	public class MainWindowConfig : PropertyChangedBase, IHasScrollBarConfig {
		static public MainWindowConfig Default {
			get { return new MainWindowConfig(); }
		}

		public MainWindowConfig() {
			_scrollBarConfig = new ScrollBarConfig();
		}

		ScrollBarConfig _scrollBarConfig;
		public ScrollBarConfig ScrollBarConfig {
			get { return _scrollBarConfig; }
			set {
				if (_scrollBarConfig == value)
					return;
				if (_scrollBarConfig == null)
					throw new ArgumentNullException("ScrollBarConfig");
				_scrollBarConfig = value;
				NotifyOfPropertyChange("ScrollBarConfig");
			}
		}

		bool _fullContent;
		public bool FullContent {
			get { return _fullContent; }
			set {
				if (_fullContent == value)
					return;
				_fullContent = value;
				NotifyOfPropertyChange("FullContent");
			}
		}
	}
}
