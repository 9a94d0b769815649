/*
 * Holds horizontal and vertical scroll offsets as bindable properties and copies them to and from
 * a GoBackAction. This lets a scroll position be stored with a back-navigation entry and restored
 * later. Setters raise change notification only when the value actually differs.
 */
using Caliburn.Micro;

namespace EvriNia.Main
{
    public class ScrollBarOffsetViewModel : PropertyChangedBase
    {
        private double _horizontal;
        private double _vertical;

        public double Horizontal
        {
            get { return this._horizontal; }
            set
            {
                if (this._horizontal == value)
                {
                    return;
                }

                this._horizontal = value;
                this.NotifyOfPropertyChange("Horizontal");
            }
        }

        public double Vertical
        {
            get { return this._vertical; }
            set
            {
                if (this._vertical == value)
                {
                    return;
                }

                this._vertical = value;
                this.NotifyOfPropertyChange("Vertical");
            }
        }

        public void Reset()
        {
            // Goes through the setters, so only offsets that were non-zero raise notification.
            this.Horizontal = 0;
            this.Vertical = 0;
        }

        public void SaveInto(GoBackAction gbAction)
        {
            // A null action is ignored, and both offsets stay as they are.
            if (gbAction == null) return;

            gbAction.ScrollBarHorizontalOffset = this.Horizontal;
            gbAction.ScrollBarVerticalOffset = this.Vertical;
        }

        public void LoadFrom(GoBackAction gbAction)
        {
            // A null action is ignored, so the current offsets are kept.
            if (gbAction == null) return;

            this.Horizontal = gbAction.ScrollBarHorizontalOffset;
            this.Vertical = gbAction.ScrollBarVerticalOffset;
        }
    }
}
