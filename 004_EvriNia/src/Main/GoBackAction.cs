/*
 * Holds the screen to return to and the scroll offsets saved for it; GoBack passes this object to
 * the callback given at construction.
 */
using System;

namespace EvriNia.Main {

	// go back from detail
	public class GoBackAction {

		readonly Action<GoBackAction> _goBack;

		public GoBackAction() {
		}

		public GoBackAction(object goBackContent, Action<GoBackAction> goBack) {
			GoBackContent = goBackContent;
			_goBack = goBack;
		}

		public object GoBackContent { get; set; }

		public double ScrollBarHorizontalOffset { get; set; }

		public double ScrollBarVerticalOffset { get; set; }

		public virtual void GoBack() {
			_goBack(this);
		}
	}
}
