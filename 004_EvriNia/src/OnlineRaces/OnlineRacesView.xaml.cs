/*
 * Online races page. One OnlineRacesRightBarView is created per view and exposed through
 * IHasRightBar. An optional tab name picks which TabItem starts selected.
 */
using System;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls;
using EvriNia.Main;

namespace EvriNia.OnlineRaces
{
    /// <summary>
    /// Interaction logic for OnlineRacesView
    /// </summary>
    public partial class OnlineRacesView : System.Windows.Controls.UserControl, IHasRightBar
    {
        private readonly FrameworkElement _rightBar;

        public OnlineRacesView()
        {
            InitializeComponent();

            _rightBar = new OnlineRacesRightBarView();
        }

        public OnlineRacesView(string tabName)
            : this()
        {
            // Matches on each TabItem's Name, not its header. Cast throws InvalidCastException if
            // an item it reaches is not a TabItem, and an unknown name throws ArgumentException.
            var ti = this.tabControl.Items.Cast<System.Windows.Controls.TabItem>().FirstOrDefault(i => i.Name == tabName);
            if (ti == null) throw new ArgumentException("TabItem not found, name=" + tabName);

            this.tabControl.SelectedItem = ti;
        }

        public FrameworkElement RightBar { get { return _rightBar; } }
    }
}
