/*
 * Abstract base for an item placed at a distance on an altitude chart. Subclasses build its visual
 * in CreateVisual and alone may assign Visual.
 */
using System.Windows;

namespace EvriNia.Routes.Training
{
    public abstract class AltitudeChartVirtualChild
    {
        abstract public UIElement CreateVisual();

        public AltitudeChartVirtualChild(double distance)
        {
            Distance = distance;
        }

        public double Distance { get; protected set; }
        public UIElement Visual { get; protected set; }

        /// <summary>
        /// Only drops the reference; overrides can release more.
        /// </summary>
        public virtual void DisposeVisual()
        {
            Visual = null;
        }
    }
}
