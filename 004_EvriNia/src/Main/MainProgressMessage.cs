/*
 * Provides four fixed messages that show or hide a progress indicator, either the normal one or
 * the one covering the full content; the private constructor allows no other combinations.
 */
namespace EvriNia.Main {
	public class MainProgressMessage {

		public static readonly MainProgressMessage Show = new MainProgressMessage(true, false);
		public static readonly MainProgressMessage Hide = new MainProgressMessage(false, false);
		public static readonly MainProgressMessage ShowFull = new MainProgressMessage(true, true);
		public static readonly MainProgressMessage HideFull = new MainProgressMessage(false, true);

		private MainProgressMessage(bool isVisible, bool fullContent) {
			IsVisible = isVisible;
			FullContent = fullContent;
		}

		public bool IsVisible { get; private set; }

		public bool FullContent { get; private set; }

	}
}
