/*
 * Code-behind for a view whose root is a WPF Button; the constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Settings
{
	/// <summary>
	/// Interaction logic for ResendVerificationEmailView.xaml
	/// </summary>
	public partial class ResendVerificationEmailView : System.Windows.Controls.Button
	{
		public ResendVerificationEmailView()
		{
			InitializeComponent();
		}
	}
}
