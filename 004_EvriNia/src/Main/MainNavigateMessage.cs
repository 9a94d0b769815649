/*
 * Carries a UI element that should become the main window content.
 */
using System.Windows;
using EvriNia.Routes;

namespace EvriNia.Main {
	public class MainNavigateMessage {
		public MainNavigateMessage(UIElement content) {
			Content = content;
		}

		public UIElement Content { get; private set; }
	}
}
