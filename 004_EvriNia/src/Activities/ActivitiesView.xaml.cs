/*
 * Code-behind for the activities list view; it also supplies a main window config, with the
 * horizontal scroll bar turned off, through IHasMainWindowConfig.
 */
using System.Windows.Controls;
using EvriNia.Main;

namespace EvriNia.Activities
{
    /// <summary>
    /// Interaction logic for ActivitiesView.xaml
    /// </summary>
    public partial class ActivitiesView : UserControl, IHasMainWindowConfig
    {
        private readonly MainWindowConfig _mainConfig;

        public ActivitiesView()
        {
            _mainConfig = new MainWindowConfig();
            _mainConfig.ScrollBarConfig.HorizontalScrollBar = false;

            InitializeComponent();
        }

        /// <summary>
        /// Returns the same instance built in the constructor on every call.
        /// </summary>
        public MainWindowConfig MainWindowConfig
        {
            get
            {
                return _mainConfig;
            }
        }
    }
}
