/*
 * Gives list controls a bindable AsTable flag whose every change calls CloseDetail. Derived
 * classes must override CloseDetail, because the base version throws and the callback would raise
 * it on the first change.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Controls
{
	public class TableListBoxBase : UserControl
	{
		public static readonly DependencyProperty AsTableProperty = DependencyProperty.Register("AsTable", typeof(bool), typeof(TableListBoxBase), new PropertyMetadata(AsTableChanged));

		private static void AsTableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (TableListBoxBase)d;

			control.CloseDetail();
		}

		public bool AsTable
		{
			get { return (bool)GetValue(AsTableProperty); }
			set { SetValue(AsTableProperty, value); }
		}

		public virtual void CloseDetail()
		{
			throw new Exception("Override in derived class");
		}
	}
}
