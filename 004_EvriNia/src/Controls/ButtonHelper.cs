/*
 * Defines two attached properties of type Brush, HoverBackgroundBrush and HoverBorderBrush, that
 * any DependencyObject can carry. Each has a static setter and getter pair. Nothing here reacts to
 * a change; values are only stored for whatever reads them.
 */
using System.Windows;
using System.Windows.Media;

namespace EvriNia.Controls
{
	public class ButtonHelper
	{
		/// <summary>
		/// With the null metadata default, an element that never had a value set reads back null
		/// from the getter.
		/// </summary>
		public static readonly DependencyProperty HoverBackgroundBrushProperty = DependencyProperty.RegisterAttached("HoverBackgroundBrush", typeof(Brush), typeof(ButtonHelper), new PropertyMetadata((Brush)null));

		public static void SetHoverBackgroundBrush(DependencyObject element, Brush value)
		{
			element.SetValue(HoverBackgroundBrushProperty, value);
		}

		public static Brush GetHoverBackgroundBrush(DependencyObject element)
		{
			return (Brush)element.GetValue(HoverBackgroundBrushProperty);
		}

		public static readonly DependencyProperty HoverBorderBrushProperty = DependencyProperty.RegisterAttached("HoverBorderBrush", typeof(Brush), typeof(ButtonHelper), new PropertyMetadata((Brush)null));

		public static void SetHoverBorderBrush(DependencyObject element, Brush value)
		{
			element.SetValue(HoverBorderBrushProperty, value);
		}

		public static Brush GetHoverBorderBrush(DependencyObject element)
		{
			return (Brush)element.GetValue(HoverBorderBrushProperty);
		}
	}
}
