using System.Windows;
using System.Windows.Controls;

using EvriNia.Helper;

namespace EvriNia.Settings
{
	/// <summary>
	/// Interaction logic for UserAccountView.xaml
	/// </summary>
	public partial class UserAccountView : UserControl
	{
		/// <summary>
		/// Only loads the XAML-defined content; no view logic lives here.
		/// </summary>
		public UserAccountView()
		{
			InitializeComponent();
		}
	}
}
