/*
 * Code-behind for a WPF user control whose constructor only loads the content defined in its XAML.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using EvriNia.Helper;

namespace EvriNia.Settings
{
	/// <summary>
	/// Interaction logic for AboutOss.xaml
	/// </summary>
	public partial class AboutOss : UserControl
	{
		public AboutOss()
		{
			InitializeComponent();
		}
	}
}
